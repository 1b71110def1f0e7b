/*
 * Boots a fresh game through Host and checks what loading the plug-in produces: the green item
 * with its tokens, icon, model and cooldown buff, and the startup log. It also checks that loading
 * stops before any item exists when a native lightning effect or its impact sound is absent. Other
 * tests cover the catalog-load report and the displays copied from the ice ring, and the logged
 * error with no displays when the tier asset disagrees. The last test checks that destroying the
 * manager object detaches every handler.
 */
using System;
using System.Linq;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

namespace VoltasBand.Tests;

public class LoadTests
{
    /// <summary>
    /// Address prefix of the two native lightning prefabs the plug-in depends on, reused to remove
    /// or alter one of them.
    /// </summary>
    const string Effects = "RoR2/Base/LightningStrikeOnHit/";

    [Fact]
    public void LoadingCreatesTheGreenItemItsCooldownAndEffects()
    {
        Host.Boot(); Host.Start();
        var item = Plugin.Item;
        Assert.Contains("[Info   : Volta's Band] Charged Perforator sound: Play_lightning_impact", Host.Log.ToString());
        Assert.Contains("Volta's Band 0.3.1 loaded", Host.Log.ToString());
        Assert.Equal("Volta's Band", Language.GetString(item.nameToken));
        Assert.All(new[] { item.pickupToken, item.descriptionToken, item.loreToken }, t => Assert.NotEqual(t, Language.GetString(t)));
        Assert.Equal((ItemTier.Tier2, "Volta_texIceRingIcon", "PickupVoltasBand"), (item.tier, item.pickupIconSprite.texture.name, item.pickupModelPrefab.name));
        Assert.Equal(32, Plugin.Cooldown.iconSprite.texture.width);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void MissingNativeEffectOrImpactSoundStopsLoadingBeforeAnyItem(bool effectMissing)
    {
        Host.Boot();
        // Either the orb effect is removed from the address table, or the impact prefab stays but
        // loses its sound name; both must make Start throw before Plugin.Item is assigned.
        if (effectMissing) Addressables.assets.Remove(Effects + "SimpleLightningStrikeOrbEffect.prefab");
        else ((GameObject)Addressables.assets[Effects + "SimpleLightningStrikeImpact.prefab"]).GetComponent<EffectComponent>().soundName = "";
        Assert.Throws<InvalidOperationException>(Host.Start);
        Assert.Null(Plugin.Item);
    }

    [Fact]
    public void CatalogLoadShowsTheBandWhereverTheIceRingShows()
    {
        Host.Boot(); Host.Start();
        Assert.Contains("Catalog ready: VoltasBand=1; tier=Tier2; cooldown=0; native band display rule sets=2", Host.Log.ToString());
        var displays = Host.BandDisplays();
        var display = displays[0].rules[0].followerPrefab;
        Assert.Equal("DisplayVolta_DisplayIceRing", display.name);
        // Direct, shared and by address, all one display; the body without the ice ring gets none.
        Assert.All(displays.Take(3), d => Assert.Equal((display, null), (d.rules[0].followerPrefab, d.rules[0].followerPrefabAddress)));
        Assert.Null(displays[3].rules);
    }

    [Fact]
    public void ItemOfAnotherTierLogsAnErrorAndGetsNoDisplays()
    {
        Host.Boot();
        // Registering a Tier2 definition whose tier is Tier1 makes the item disagree with its
        // catalog, which is logged rather than thrown, since Start returns normally here.
        Addressables.assets["RoR2/Base/Common/Tier2Def.asset"] = new ItemTierDef { tier = ItemTier.Tier1 };
        Host.Start();
        Assert.Contains("[Error  : Volta's Band] Volta's Band is missing from a content catalog.", Host.Log.ToString());
        Assert.All(Host.BandDisplays(), d => Assert.Null(d.rules));
    }

    [Fact]
    public void DestroyedPluginNoLongerHandlesHitsOrCatalogLoad()
    {
        var (player, monster) = Host.Fight();
        // Destroying the manager takes the Plugin component with it, and clearing the log lets the
        // final assertion catch any later output.
        UnityEngine.Object.Destroy(Host.Manager); Host.Log.GetStringBuilder().Clear();
        // A hit of ten times base damage, a second catalog load and a second of run time reach
        // each handler the plug-in hooked; none may blast, add cooldown or log.
        Host.Hit(player, monster, 1000f); RoR2Application.FinishLoad(); Run.Advance(1f);
        Assert.Empty(BlastAttack.fired);
        Assert.False(player.HasBuff(Plugin.Cooldown));
        Assert.Empty(Host.Log.ToString());
    }
}
