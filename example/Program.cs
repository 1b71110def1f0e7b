/*
 * Plays one scripted fight: the first argument is how many of the item the player holds, the
 * second the player's base damage, and each later one either hits the monster for that amount or,
 * as wait:S, advances the clock S seconds. After each step it prints, then clears, the effects and
 * blasts recorded so far, along with the player's cooldown buff stacks.
 */
using System;
using System.Globalization;
using System.Linq;
using RoR2;
using RoR2.Orbs;
using UnityEngine;
using UnityEngine.Networking;

namespace VoltasBand.Example;

/// <summary>
/// Does the host's part: BepInEx loads the plug-in, the game finishes loading, and a short fight
/// plays from the command line, RINGS BASE HIT..., where wait:S lets S more seconds pass.
/// </summary>
internal static class Program
{
    static void Main(string[] args)
    {
        // Only the ring count and base damage are required; with no further arguments the run ends
        // after the pickup line.
        if (args.Length < 2) { Console.WriteLine("usage: RINGS BASE HIT... (a hit may be wait:SECONDS)"); return; }
        RoR2Application.Boot();
        var manager = new GameObject("BepInEx_Manager"); manager.AddComponent<Plugin>();
        // The plug-in is added after Boot, which clears all content, and before FinishLoad, which
        // gives catalog indices to the items registered by then and invokes onLoad.
        RoR2Application.FinishLoad();
        // Awake on the new OrbManager makes it the instance, so orbs queued by a hit arrive while
        // Run.Advance moves the clock.
        NetworkServer.active = true; new GameObject("Run", typeof(OrbManager));
        var item = ItemCatalog.Find("VoltasBand"); var cooldown = BuffCatalog.Find("VoltasBandCooldown");
        // A fractional count is truncated, so "2.7" gives two rings.
        var player = Body("Player", TeamIndex.Player, Number(args[1])); player.inventory.GiveItem(item, (int)Number(args[0]));
        var monster = Body("Monster", TeamIndex.Monster, 10f);
        Console.WriteLine($"Picked up {Language.GetString(item.nameToken)} x{args[0]}: {Language.GetString(item.pickupToken)}");
        foreach (var arg in args.Skip(2))
        {
            if (arg.StartsWith("wait:")) Run.Advance(Number(arg.Substring(5)));
            else
            {
                GlobalEventManager.ServerDamageDealt(new DamageReport(new DamageInfo { damage = Number(arg), position = new Vector3(10f, 0f, 5f) }, player, monster));
                Console.WriteLine($"t={Run.time:F1}s Player hits Monster for {arg}; cooldown stacks: {player.GetBuffCount(cooldown)}");
                // Each hit is followed by one second, so hits land a second apart and any orb due
                // in that second arrives before the printout.
                Run.Advance(1f);
            }
            foreach (var (time, prefab, origin, scale, sound) in EffectManager.spawned)
                Console.WriteLine($"  t={time:F1}s effect {prefab} at {origin}, scale {scale}" + (string.IsNullOrEmpty(sound) ? "" : ", sound " + sound));
            foreach (var (time, b) in BlastAttack.fired)
                Console.WriteLine($"  t={time:F1}s blast at {b.position}: {b.baseDamage} damage, radius {b.radius}, crit {b.crit}, proc {b.procCoefficient}, " +
                    $"falloff {b.falloffModel}, Rings {b.procChainMask.HasProc(ProcType.Rings)}, by {b.attacker.name}");
            EffectManager.spawned.Clear(); BlastAttack.fired.Clear();
            Console.WriteLine($"t={Run.time:F1}s Player cooldown stacks: {player.GetBuffCount(cooldown)}");
        }
        // The game closing.
        UnityEngine.Object.Destroy(manager);
    }

    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    static CharacterBody Body(string name, TeamIndex team, float damage)
    {
        // Inventory is listed before CharacterBody so that the body's Awake, which runs as the
        // body is added, finds the inventory.
        var body = new GameObject(name, typeof(Inventory), typeof(HealthComponent), typeof(CharacterBody)).GetComponent<CharacterBody>();
        body.teamIndex = team; body.damage = damage; return body;
    }
}
