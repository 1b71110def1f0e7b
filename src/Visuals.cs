/*
 * Gives the item a lightning look by recoloring native ring assets. Textures are copied through
 * the GPU and remapped pixel by pixel, materials are cloned with remapped textures and tints, and
 * prefabs have their renderers, item-display infos and lights switched to those copies. Each
 * conversion is cached by source object, so shared textures, materials and follower models are
 * converted once and reused. AddDisplays gives the new item recolored copies of the source ring's
 * display rules and needs catalog indices.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering;

namespace VoltasBand;

internal static class Visuals
{
    /// <summary>
    /// There is one cache per texture mode, because the same source converted as an icon, in blue
    /// or plain gives different results.
    /// </summary>
    static readonly Dictionary<Texture, Texture2D> textures = new();
    static readonly Dictionary<Texture, Texture2D> blueTextures = new();
    static readonly Dictionary<Texture, Texture2D> icons = new();
    static readonly Dictionary<Material, Material> materials = new();
    static readonly Dictionary<GameObject, GameObject> displays = new();
    /// <summary>
    /// A dark blue tint, scaled by brightness for gem and rune colors and used as it is for lights.
    /// </summary>
    internal static readonly Color Lightning = new(0.060f, 0.22f, 0.72f);

    internal static T Load<T>(object key) where T : Object
    {
        var asset = Addressables.LoadAssetAsync<T>(key).WaitForCompletion();
        if (!asset) throw new System.InvalidOperationException("Missing native band asset: " + key);
        return asset;
    }

    /// <summary>
    /// Reads the embedded PNG into a 2×2 placeholder texture, which LoadImage resizes to the
    /// image's real size. A missing resource or undecodable data throws.
    /// </summary>
    internal static Sprite LoadIcon(string resource = "VoltasBand.Cooldown.png")
    {
        using var icon = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource);
        using var buffer = new MemoryStream();
        if (icon == null) throw new System.InvalidOperationException("Embedded cooldown icon missing.");
        icon.CopyTo(buffer);
        var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
        if (!ImageConversion.LoadImage(texture, buffer.ToArray())) throw new System.InvalidOperationException("Invalid cooldown icon.");
        return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }

    /// <summary>
    /// Example: the pixel (60, 120, 80) passes, since 120 &gt; 69 and 120 &gt; 88. Pixels like this
    /// are left unchanged in icons.
    /// </summary>
    internal static bool IsRarityGreen(Color32 pixel) => pixel.g > pixel.r * 1.15f && pixel.g > pixel.b * 1.1f;

    internal static Texture2D LightningTexture(Texture source, bool icon = false, bool blue = false)
    {
        if (!source) return null;
        var pool = icon ? icons : blue ? blueTextures : textures;
        if (pool.TryGetValue(source, out var existing)) return existing;
        // With a null graphics device, the source is returned unconverted and is not cached. A
        // source that is not a Texture2D gives null.
        if (SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null) return source as Texture2D;
        var priorTarget = RenderTexture.active;
        // Blitting into a temporary render target and reading it back lets the pixels be read even
        // when the source texture is not readable.
        var temp = RenderTexture.GetTemporary(source.width, source.height, 0,
            RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
        Texture2D copy = null;
        try
        {
            Graphics.Blit(source, temp); RenderTexture.active = temp;
            copy = new Texture2D(source.width, source.height, TextureFormat.RGBA32, true, false)
            { name = "Volta_" + source.name, filterMode = source.filterMode, wrapMode = source.wrapMode };
            copy.ReadPixels(new Rect(0, 0, source.width, source.height), 0, 0);
            var pixels = copy.GetPixels32();
            for (int i = 0; i < pixels.Length; ++i)
            {
                var original = pixels[i];
                if (icon && IsRarityGreen(original)) continue;
                // Luminance is the brightest channel, so hue is lost and only brightness remains.
                // At luminance 1, metal is (.62, .64, .68) and hot is (.08, .31, .77); a gem
                // weight of 0 picks metal and 1 picks hot.
                float luminance = Mathf.Max(original.r, Mathf.Max(original.g, original.b)) / 255f;
                var metal = new Color(luminance * .62f, luminance * .64f, luminance * .68f, original.a / 255f);
                var hot = new Color(luminance * (.055f + .025f * luminance), luminance * (.16f + .15f * luminance), luminance * (.52f + .25f * luminance), original.a / 255f);
                float gem = blue ? 1f : 0f;
                if (icon)
                {
                    // The pixel index maps to UV at the pixel center, with the column from i %
                    // width and the row from i / width. The gem weight is the larger of two
                    // elliptical regions in that space.
                    float u = (i % source.width + .5f) / source.width, v = (i / source.width + .5f) / source.height;
                    gem = Mathf.Max(GemFace(u, v, .435f, .191f, .075f, .065f), GemFace(u, v, .908f, .638f, .018f, .039f));
                }
                pixels[i] = Color.Lerp(metal, hot, gem);
            }
            // Mipmaps are rebuilt, the copy stays readable, and the result is cached under the
            // original source.
            copy.SetPixels32(pixels); copy.Apply(true, false); pool.Add(source, copy); return copy;
        }
        catch
        {
            if (copy) Object.Destroy(copy);
            throw;
        }
        finally { RenderTexture.active = priorTarget; RenderTexture.ReleaseTemporary(temp); }
    }

    static float GemFace(float u, float v, float x, float y, float rx, float ry)
    {
        // Distances are normalized by each radius, so 1 is the ellipse edge. The weight is 1 up to
        // 0.8, 0 past 1.1, and smooth in between; at 0.95, InverseLerp gives 0.5 and the weight is
        // 0.5.
        float nx = (u - x) / rx, ny = (v - y) / ry, distance = Mathf.Sqrt(nx * nx + ny * ny);
        return 1f - Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(.8f, 1.1f, distance));
    }

    internal static Sprite LightningIcon(Sprite source)
    {
        if (!source) throw new System.InvalidOperationException("Native band icon missing.");
        var texture = LightningTexture(source.texture, true);
        // Reusing the source rect works because the copy has the source's size. Sprite.Create
        // takes a pivot normalized to 0..1, so the pixel pivot is divided by the rect size.
        var icon = Sprite.Create(texture, source.rect,
            new Vector2(source.pivot.x / source.rect.width, source.pivot.y / source.rect.height), source.pixelsPerUnit);
        icon.name = "Volta_" + source.name; return icon;
    }

    static Material LightningMaterial(Material source)
    {
        if (!source) return null;
        // Materials that are already converted pass through, so converting a prefab twice does not
        // stack the recolor.
        if (source.name.StartsWith("Volta_", System.StringComparison.Ordinal)) return source;
        if (materials.TryGetValue(source, out var existing)) return existing;
        var material = new Material(source) { name = "Volta_" + source.name };
        bool gemstone = source.name.IndexOf("Gemstone", System.StringComparison.OrdinalIgnoreCase) >= 0;
        bool rune = source.name.IndexOf("Runes", System.StringComparison.OrdinalIgnoreCase) >= 0;
        foreach (var property in new[] { "_MainTex", "_EmTex", "_EmissionMap", "_RemapTex", "_FlowHeightRamp", "_FresnelRamp" })
            if (material.HasProperty(property) && material.GetTexture(property))
                material.SetTexture(property, LightningTexture(material.GetTexture(property), false, gemstone || rune));
        foreach (var property in new[] { "_Color", "_TintColor", "_EmColor", "_EmissionColor" })
            if (material.HasProperty(property))
            {
                // Each color becomes its brightest channel times the tint. (0.2, 0.8, 0.4) turns
                // into (0.8, 0.8, 0.8) for plain materials and into (0.048, 0.176, 0.576) for
                // gemstones and runes.
                var c = material.GetColor(property); float light = Mathf.Max(c.r, Mathf.Max(c.g, c.b));
                var tint = gemstone || rune ? Lightning : Color.white;
                material.SetColor(property, new Color(tint.r * light, tint.g * light, tint.b * light, c.a));
            }
        // Gemstones also get a white emission texture with a fixed blue emission color and
        // stronger flow and fresnel, which replaces the emission texture converted above.
        if (gemstone)
        {
            if (material.HasProperty("_FresnelBoost")) material.SetFloat("_FresnelBoost", 2.2f);
            if (material.HasProperty("_FlowDiffuseStrength")) material.SetFloat("_FlowDiffuseStrength", .8f);
            if (material.HasProperty("_FlowEmissionStrength")) material.SetFloat("_FlowEmissionStrength", 1.3f);
            if (material.HasProperty("_EmTex")) material.SetTexture("_EmTex", Texture2D.whiteTexture);
            if (material.HasProperty("_EmColor")) material.SetColor("_EmColor", new Color(.015f, .080f, .600f));
            if (material.HasProperty("_EmPower")) material.SetFloat("_EmPower", 2.5f);
            material.EnableKeyword("EMISSION");
        }
        materials.Add(source, material); return material;
    }

    internal static GameObject LightningPrefab(GameObject source, string name)
    {
        if (!source) throw new System.InvalidOperationException("Native band model missing.");
        var model = PrefabAPI.InstantiateClone(source, name, false);
        foreach (var renderer in model.GetComponentsInChildren<Renderer>(true))
        {
            // sharedMaterials returns an array copy, so the array is edited and then assigned
            // back.
            var sharedMaterials = renderer.sharedMaterials;
            for (int i = 0; i < sharedMaterials.Length; ++i) sharedMaterials[i] = LightningMaterial(sharedMaterials[i]);
            renderer.sharedMaterials = sharedMaterials;
        }
        foreach (var display in model.GetComponentsInChildren<ItemDisplay>(true))
        {
            if (display.rendererInfos == null) continue;
            // The array is cloned before editing. Materials held only as addressable references
            // are loaded, and the address is cleared so that the converted material is used.
            var infos = (CharacterModel.RendererInfo[])display.rendererInfos.Clone();
            for (int i = 0; i < infos.Length; ++i)
            {
                var material = infos[i].defaultMaterial;
                if (!material && infos[i].defaultMaterialAddress != null && infos[i].defaultMaterialAddress.RuntimeKeyIsValid())
                    material = Load<Material>(infos[i].defaultMaterialAddress.RuntimeKey);
                infos[i].defaultMaterial = LightningMaterial(material); infos[i].defaultMaterialAddress = null;
            }
            display.rendererInfos = infos; display.canBeEliteRecolored = false;
        }
        foreach (var light in model.GetComponentsInChildren<Light>(true)) light.color = Lightning;
        return model;
    }

    internal static int AddDisplays()
    {
        int sets = 0; var seen = new HashSet<ItemDisplayRuleSet>();
        foreach (var body in BodyCatalog.allBodyPrefabs)
        foreach (var model in body.GetComponentsInChildren<CharacterModel>(true))
        {
            var rules = model.itemDisplayRuleSet;
            // Rule sets shared by several models are processed only once.
            if (!rules || !seen.Add(rules)) continue;
            var group = rules.GetItemDisplayRuleGroup(Plugin.SourceItem.itemIndex);
            if (group.rules == null || group.rules.Length == 0) continue;
            // The source's rules are cloned, so its own group stays unchanged. Each follower model
            // is converted once and shared across rule sets through the cache.
            var stockRules = (ItemDisplayRule[])group.rules.Clone();
            for (int i = 0; i < stockRules.Length; ++i)
            {
                var follower = stockRules[i].followerPrefab;
                if (!follower && stockRules[i].followerPrefabAddress != null && stockRules[i].followerPrefabAddress.RuntimeKeyIsValid())
                    follower = Load<GameObject>(stockRules[i].followerPrefabAddress.RuntimeKey);
                if (!follower) continue;
                if (!displays.TryGetValue(follower, out var display))
                {
                    display = LightningPrefab(follower, "DisplayVolta_" + follower.name);
                    displays.Add(follower, display);
                }
                stockRules[i].followerPrefab = display; stockRules[i].followerPrefabAddress = null;
            }
            rules.SetDisplayRuleGroup(Plugin.Item, new DisplayRuleGroup { rules = stockRules });
            // Runtime values are rebuilt after the group is set. The returned number counts the
            // rule sets that received rules.
            rules.GenerateRuntimeValues(); ++sets;
        }
        return sets;
    }
}
