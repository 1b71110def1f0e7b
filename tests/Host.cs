using System;
using System.IO;
using System.Linq;
using RoR2;
using RoR2.Orbs;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

// The stand-in's state is static, so tests run one at a time, each from a fresh game.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VoltasBand.Tests;

/// <summary>
/// Plays the host: a fresh game, BepInEx adding the plug-in, the game's load, and a run on the server.
/// </summary>
internal static class Host
{
    internal static StringWriter Log;
    internal static GameObject Manager;

    internal static void Boot()
    {
        RoR2Application.Boot(); Plugin.Item = Plugin.SourceItem = null; Plugin.Cooldown = null;
        Console.SetOut(Log = new StringWriter());
    }

    internal static void Start()
    {
        Manager = new GameObject("BepInEx_Manager"); Manager.AddComponent<Plugin>();
        RoR2Application.FinishLoad();
    }

    internal static (CharacterBody player, CharacterBody monster) Fight(int rings = 1)
    {
        Boot(); Start(); NetworkServer.active = true; new GameObject("Run", typeof(OrbManager));
        var player = Body("Player", TeamIndex.Player); player.inventory.GiveItem(Plugin.Item, rings);
        return (player, Body("Monster", TeamIndex.Monster));
    }

    static CharacterBody Body(string name, TeamIndex team)
    {
        var body = new GameObject(name, typeof(Inventory), typeof(HealthComponent), typeof(CharacterBody)).GetComponent<CharacterBody>();
        body.teamIndex = team; body.damage = 100f; return body;
    }

    internal static void Hit(CharacterBody player, CharacterBody monster, float damage, bool crit = false) =>
        GlobalEventManager.ServerDamageDealt(new DamageReport(new DamageInfo { damage = damage, position = new Vector3(1f, 2f, 3f), crit = crit }, player, monster));

    internal static DisplayRuleGroup[] BandDisplays() => BodyCatalog.allBodyPrefabs
        .Select(b => b.GetComponentsInChildren<CharacterModel>(true)[0].itemDisplayRuleSet.GetItemDisplayRuleGroup(Plugin.Item.itemIndex)).ToArray();
}
