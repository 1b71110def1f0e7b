/*
 * Drives heavy hits on the server through Host.Fight and Host.Hit and watches the blasts, effects,
 * buffs and log that follow. A heavy hit adds ten cooldown stacks that fall by one per second and
 * queues two storm strikes. Each strike arrives as a bolt effect, an impact effect with its sound,
 * and one blast. Further tests show that a strike blasts once at most and not at all once its
 * attacker is gone, and that activation logging follows the config read at load. The table test
 * breaks one trigger condition at a time and expects neither strikes nor cooldown.
 */
using System.IO;
using System.Linq;
using RoR2;
using RoR2.Orbs;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace VoltasBand.Tests;

public class StrikeTests
{
    [Fact]
    public void HeavyHitCallsTwoStrikesAndTenSecondsOfCooldown()
    {
        // Two rings, and 500 against base damage 100 is five times base, so the hit is heavy.
        var (player, monster) = Host.Fight(2);
        Host.Hit(player, monster, 500f);
        Assert.Equal(10, player.GetBuffCount(Plugin.Cooldown));
        Run.Advance(1f);
        // The two strikes fire at .1 and .6, half a second apart.
        Assert.Equal(new[] { .1f, .6f }, BlastAttack.fired.Select(f => f.time));
        Assert.Equal(9, player.GetBuffCount(Plugin.Cooldown));
        // Ten seconds in all clears the cooldown, so the next heavy hit applies ten stacks again.
        Run.Advance(9f); Host.Hit(player, monster, 500f);
        Assert.Equal(10, player.GetBuffCount(Plugin.Cooldown));
    }

    [Fact]
    public void StrikeLandsAsBoltImpactAndOneFullBlast()
    {
        var (player, monster) = Host.Fight(2);
        // Advancing .3 passes only the first strike, at .1, so exactly one blast is expected.
        Host.Hit(player, monster, 500f, crit: true); Run.Advance(.3f);
        var at = new Vector3(1f, 2f, 3f);
        Assert.Equal(new[] { ("VoltaStormBolt", at, ""), ("VoltaStormImpact", at, "Play_lightning_impact") },
            EffectManager.spawned.Select(e => (e.prefab, e.origin, e.sound)));
        var blast = Assert.Single(BlastAttack.fired).blast;
        // Blast damage 1500 is the 500 hit times 3, the multiplier for two rings; crit carries
        // over, proc coefficient is zero, and the Rings proc is set, which the table test below
        // shows blocks a further activation.
        Assert.Equal((player.gameObject, at, 5f, 1500f, true, 0f, true, BlastAttack.FalloffModel.None),
            (blast.attacker, blast.position, blast.radius, blast.baseDamage, blast.crit, blast.procCoefficient, blast.procChainMask.HasProc(ProcType.Rings), blast.falloffModel));
    }

    [Fact]
    public void StrikeLandsOnceAndNotAtAllWithoutItsAttacker()
    {
        var (player, monster) = Host.Fight();
        var strike = new StormStrikeOrb { attacker = player.gameObject, damage = 10f };
        // Arriving twice still fires only one blast.
        strike.OnArrival(); strike.OnArrival();
        Assert.Single(BlastAttack.fired);
        // The heavy hit queues strikes, but their attacker is destroyed before they arrive, so no
        // second blast fires.
        Host.Hit(player, monster, 500f); Object.Destroy(player.gameObject); Run.Advance(1f);
        Assert.Single(BlastAttack.fired);
    }

    [Theory]
    [InlineData("[Debug]\nLogActivations = true", true)]
    [InlineData(null, false)]
    public void ActivationsAreLoggedOnlyWhenTheConfigSaysSo(string config, bool logged)
    {
        Directory.CreateDirectory("BepInEx/config");
        // The file is written or removed before Fight loads the plug-in and deleted right after,
        // so only the value read at load decides; with no file, logging stays off.
        if (config == null) File.Delete("BepInEx/config/obdeza.voltasband.cfg");
        else File.WriteAllText("BepInEx/config/obdeza.voltasband.cfg", config);
        var (player, monster) = Host.Fight();
        File.Delete("BepInEx/config/obdeza.voltasband.cfg");
        Host.Hit(player, monster, 500f);
        // The position is the one Host.Hit always sends, printed to two decimals.
        Assert.Equal(logged, Host.Log.ToString().Contains("Volta's Band activated by Player at (1.00, 2.00, 3.00)"));
    }

    [Theory]
    [InlineData("")]
    [InlineData("same team")]
    [InlineData("self")]
    [InlineData("neutral")]
    [InlineData("rejected")]
    [InlineData("damage over time")]
    [InlineData("second half")]
    [InlineData("rings proc")]
    [InlineData("cooldown")]
    [InlineData("no rings")]
    [InlineData("not server")]
    [InlineData("no orb manager")]
    [InlineData("below 4x")]
    public void OnlyHitsThatKeepEveryRuleCallStrikes(string broken)
    {
        var (player, monster) = Host.Fight();
        // 400 is exactly four times base damage 100, the lowest heavy hit, so 399.9 in "below 4x"
        // breaks only that rule.
        var hit = new DamageInfo { damage = 400f };
        // The victim team is set explicitly so each case changes one condition; "self" makes the
        // player its own victim while the team stays Monster.
        var report = new DamageReport(hit, player, broken == "self" ? player : monster) { victimTeamIndex = TeamIndex.Monster };
        switch (broken)
        {
            case "same team": report.victimTeamIndex = TeamIndex.Player; break;
            case "neutral": report.victimTeamIndex = TeamIndex.Neutral; break;
            case "rejected": hit.rejected = true; break;
            case "damage over time": hit.dotIndex = DotController.DotIndex.Bleed; break;
            case "second half": hit.delayedDamageSecondHalf = true; break;
            case "rings proc": hit.procChainMask.AddProc(ProcType.Rings); break;
            case "cooldown": player.AddTimedBuff(Plugin.Cooldown, 1f); break;
            // Giving -1 removes the single ring Fight handed out.
            case "no rings": player.inventory.GiveItem(Plugin.Item, -1); break;
            case "not server": NetworkServer.active = false; break;
            case "no orb manager": Object.Destroy(OrbManager.instance); break;
            case "below 4x": hit.damage = 399.9f; break;
        }
        GlobalEventManager.ServerDamageDealt(report); Run.Advance(1f);
        // Only the unbroken case fires both blasts and adds cooldown; every broken rule stops the
        // two together.
        Assert.Equal(broken == "" ? 2 : 0, BlastAttack.fired.Count);
        Assert.Equal(broken == "", player.HasBuff(Plugin.Cooldown));
    }
}
