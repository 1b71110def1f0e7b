/*
 * Checks how the plug-in recolours the native ice ring's art into lightning colours. The first
 * test puts a hand-built icon texture and a three-material model under the ice ring's addresses
 * before Start. It then compares the loaded item's icon pixels, sprite geometry, material colours,
 * emission settings and light colour with fixed values, and confirms the source model keeps its
 * own material. A second test covers the texture path without a graphics device, which hands back
 * its input. The third shows that converting a model again, or converting an already converted
 * one, returns the same cached materials the item displays wear.
 */
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering;
using Xunit;

namespace VoltasBand.Tests;

public class LookTests
{
    /// <summary>
    /// The native ice ring definition; the runtime keys of its icon and model references are the
    /// addresses these tests overwrite.
    /// </summary>
    static ItemDef IceRing => (ItemDef)Addressables.assets["RoR2/Base/ElementalRings/IceRing.asset"];

    /// <summary>
    /// Shared materials of the first renderer found, inactive children included.
    /// </summary>
    static Material[] Materials(GameObject model) => model.GetComponentsInChildren<Renderer>(true)[0].sharedMaterials;

    [Fact]
    public void LoadedBandWearsLightningColours()
    {
        Host.Boot();
        var texture = new Texture2D(100, 100, TextureFormat.RGBA32, false);
        var pixels = texture.GetPixels32();
        // Rarity green, white at both gem faces' centres (one half transparent), and white elsewhere.
        pixels[0] = new(40, 160, 60, 255); pixels[1943] = pixels[6390] = pixels[9010] = new(255, 255, 255, 255); pixels[6390].a = 128;
        texture.SetPixels32(pixels);
        // The pivot is given in normalised units of a 100-pixel rect; the rebuilt sprite must
        // report it in pixels, 25 and 75, with the same rect and 50 pixels per unit.
        Addressables.assets[IceRing.pickupIconSpriteReference.RuntimeKey] = Sprite.Create(texture, new Rect(0, 0, 100, 100), new Vector2(.25f, .75f), 50f);
        var model = new GameObject("Ring", typeof(Renderer), typeof(Light));
        var own = new[] { new Material { name = "matGemstone" }, new Material { name = "matRunes" }, new Material { name = "matBand" } };
        foreach (var material in own) material.SetColor("_Color", new Color(.5f, .2f, .1f));
        // Only the gem gets emission values, all of which the conversion replaces: white emission
        // texture, power 1 becoming 2.5, fresnel boost 1 becoming 2.2.
        own[0].SetFloat("_EmPower", 1f); own[0].SetFloat("_FresnelBoost", 1f); own[0].SetColor("_EmColor", Color.white); own[0].SetTexture("_EmTex", texture);
        model.GetComponent<Renderer>().sharedMaterials = own;
        Addressables.assets[IceRing.pickupModelReference.RuntimeKey] = model;
        Host.Start();

        var icon = Plugin.Item.pickupIconSprite; var result = icon.texture.GetPixels32();
        // Pixel 0 keeps its green, both white gem pixels become the same blue with the
        // half-transparent one keeping alpha 128, and the other white pixel turns grey.
        Assert.Equal(new Color32[] { pixels[0], new(20, 79, 196, 255), new(20, 79, 196, 128), new(158, 163, 173, 255) },
            new[] { result[0], result[1943], result[6390], result[9010] });
        Assert.Equal((new Rect(0, 0, 100, 100), new Vector2(25f, 75f), 50f), (icon.rect, icon.pivot, icon.pixelsPerUnit));
        var recoloured = Materials(Plugin.Item.pickupModelPrefab);
        // Gem and rune materials become the lightning colour at half strength, while the band
        // material's .5, .2, .1 becomes a flat .5 grey.
        var blue = new Color(Visuals.Lightning.r * .5f, Visuals.Lightning.g * .5f, Visuals.Lightning.b * .5f);
        Assert.Equal(new[] { blue, blue, new Color(.5f, .5f, .5f) }, System.Array.ConvertAll(recoloured, m => m.GetColor("_Color")));
        var gem = recoloured[0];
        Assert.Equal((Texture2D.whiteTexture, new Color(.015f, .080f, .600f), 2.5f, 2.2f, true, false),
            (gem.GetTexture("_EmTex"), gem.GetColor("_EmColor"), gem.GetFloat("_EmPower"), gem.GetFloat("_FresnelBoost"), gem.IsKeywordEnabled("EMISSION"), recoloured[1].IsKeywordEnabled("EMISSION")));
        Assert.Equal(Visuals.Lightning, Plugin.Item.pickupModelPrefab.GetComponent<Light>().color);
        // The converted prefab holds new materials: the source model still has own[0], its
        // emission power still 1.
        Assert.Equal((own[0], 1f), (Materials(model)[0], own[0].GetFloat("_EmPower")));
    }

    [Fact]
    public void WithoutAGraphicsDeviceATextureComesBackUnchanged()
    {
        // With device type Null the very same texture object comes back instead of a recoloured
        // copy.
        Host.Boot(); SystemInfo.graphicsDeviceType = GraphicsDeviceType.Null;
        var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
        Assert.Same(texture, Visuals.LightningTexture(texture, true));
    }

    [Fact]
    public void ConversionsAreCachedAndDisplaysWearTheRecolouredMaterials()
    {
        Host.Boot(); Host.Start();
        var first = Materials(Plugin.Item.pickupModelPrefab);
        // Converting the native model again, or the converted one, never stacks tints.
        Assert.Equal(first, Materials(Visuals.LightningPrefab((GameObject)Addressables.assets[IceRing.pickupModelReference.RuntimeKey], "Again")));
        Assert.Equal(first, Materials(Visuals.LightningPrefab(Plugin.Item.pickupModelPrefab, "Twice")));
        // Display renderers take their recoloured materials directly, named with the Volta_ prefix
        // and no address, and opt out of elite recolouring.
        var display = Host.BandDisplays()[0].rules[0].followerPrefab.GetComponent<ItemDisplay>();
        Assert.All(display.rendererInfos, i => Assert.Equal(("Volta_", null), (i.defaultMaterial.name.Substring(0, 6), i.defaultMaterialAddress)));
        Assert.False(display.canBeEliteRecolored);
    }
}
