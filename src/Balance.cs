/*
 * Holds the tuning numbers shared by the trigger check and the storm strikes: cooldown seconds,
 * strike timing, blast radius and damage per stack.
 */
namespace VoltasBand;

internal static class Balance
{
    internal const float Cooldown = 10f;
    internal const float FirstStrikeDelay = 0.1f;
    internal const float StrikeInterval = 0.5f;
    internal const float BlastRadius = 5f;
    internal static float DamageMultiplier(int stacks) => stacks > 0 ? 1.5f * stacks : 0f;
    /// <summary>
    /// The ratio is taken in double. With base damage 12, a 48-damage hit gives exactly 4 and
    /// qualifies, while 47 does not.
    /// </summary>
    internal static bool HeavyHit(float damage, float baseDamage, float procCoefficient) =>
        Finite(damage) && Finite(baseDamage) && Finite(procCoefficient) &&
        baseDamage > 0f && procCoefficient > 0f && (double)damage / baseDamage >= 4d;
    static bool Finite(float value) => !float.IsNaN(value) && !float.IsInfinity(value);
}
