/*
 * Checks the two balance rules with no game running. A hit is heavy only from four times the base
 * damage with finite inputs and a nonzero base damage and proc coefficient. Each ring adds 1.5 to
 * the multiplier, and zero or negative counts give zero.
 */
using Xunit;

namespace VoltasBand.Tests;

public class BalanceTests
{
    /// <summary>
    /// 399.9 against 4 × 100 = 400 falls just short, so reaching the threshold exactly still counts
    /// as heavy.
    /// </summary>
    [Theory]
    [InlineData(400f, 100f, 1f, true)]
    [InlineData(399.9f, 100f, 1f, false)]
    [InlineData(float.NaN, 100f, 1f, false)]
    [InlineData(float.PositiveInfinity, 100f, 1f, false)]
    [InlineData(400f, 0f, 1f, false)]
    [InlineData(400f, 100f, 0f, false)]
    [InlineData(400f, 100f, float.NegativeInfinity, false)]
    public void HeavyHitNeedsFourTimesBaseDamageFromFiniteInputs(float damage, float baseDamage, float proc, bool heavy) =>
        Assert.Equal(heavy, Balance.HeavyHit(damage, baseDamage, proc));

    [Theory]
    [InlineData(1, 1.5f)]
    [InlineData(3, 4.5f)]
    [InlineData(0, 0f)]
    [InlineData(-2, 0f)]
    public void EachRingAddsOneAndAHalfTimesTheHit(int rings, float multiplier) =>
        Assert.Equal(multiplier, Balance.DamageMultiplier(rings));
}
