/*
 * Decides on the server whether a damage report triggers the band. If it does, it starts the
 * cooldown and queues two delayed storm-strike orbs whose proc mask marks them as ring procs.
 */
using RoR2;
using RoR2.Orbs;
using UnityEngine.Networking;

namespace VoltasBand;

internal static class ChainEffect
{
    internal static bool Apply(DamageReport report, ItemDef item, BuffDef cooldown)
    {
        if (!NetworkServer.active || report?.damageInfo == null || !item || !cooldown) return false;
        var damage = report.damageInfo;
        var attacker = report.attackerBody;
        // Rejects self or same-team hits, neutral victims, rejected, second-half or
        // damage-over-time hits, zero damage, hits already carrying the ring proc (the strikes
        // included), hits under four times base damage, and an active cooldown.
        if (!attacker || !attacker.inventory || !report.victim || !report.victimBody ||
            attacker == report.victimBody || report.attackerTeamIndex == report.victimTeamIndex ||
            report.victimTeamIndex == TeamIndex.Neutral || damage.rejected ||
            damage.delayedDamageSecondHalf || damage.dotIndex != DotController.DotIndex.None ||
            report.damageDealt <= 0f || damage.procChainMask.HasProc(ProcType.Rings) ||
            !Balance.HeavyHit(damage.damage, attacker.damage, damage.procCoefficient) ||
            attacker.HasBuff(cooldown) || !OrbManager.instance) return false;

        int stacks = attacker.inventory.GetItemCountEffective(item);
        if (stacks <= 0) return false;
        // With a 48-damage hit and two stacks, each strike deals 48 × 3 = 144.
        float strikeDamage = damage.damage * Balance.DamageMultiplier(stacks);
        if (float.IsNaN(strikeDamage) || float.IsInfinity(strikeDamage)) return false;
        var mask = damage.procChainMask;
        mask.AddProc(ProcType.Rings);
        // Adds ten stacks lasting 1 to 10 seconds, so the count drops by one each second and the
        // cooldown clears after 10 s.
        for (int second = 1; second <= Balance.Cooldown; ++second)
            attacker.AddTimedBuff(cooldown, second);
        // The two strikes land after 0.1 s and 0.6 s.
        for (int strike = 0; strike < 2; ++strike)
            OrbManager.instance.AddOrb(new StormStrikeOrb
            {
                origin = damage.position,
                attacker = attacker.gameObject,
                team = report.attackerTeamIndex,
                damage = strikeDamage,
                crit = damage.crit,
                mask = mask,
                delay = Balance.FirstStrikeDelay + strike * Balance.StrikeInterval
            });
        return true;
    }
}
