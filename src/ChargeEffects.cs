/*
 * Builds the two effect templates shown when a storm strike lands, and defines the orb that fires
 * the strike. Register clones native lightning effects into an inactive holder that survives scene
 * loads, silences the clones, restores the sound only on the impact template, and registers both
 * as content. Each queued StormStrikeOrb waits its delay, then spawns both effects and a blast at
 * its origin. Register must run before any orb arrives, since Emit skips null templates.
 */
using R2API;
using RoR2;
using RoR2.Orbs;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace VoltasBand;

internal static class ChargeEffects
{
    internal static GameObject Strike, Burst; internal static string ThunderEvent; static Transform storage;

    internal static void Register()
    {
        // Because the holder is inactive, clones parented under it stay dormant templates even
        // after SetActive(true).
        var storageObject = new GameObject("VoltaChargeEffectTemplates"); storageObject.SetActive(false);
        Object.DontDestroyOnLoad(storageObject); storage = storageObject.transform;
        Strike = Clone("RoR2/Base/LightningStrikeOnHit/SimpleLightningStrikeOrbEffect.prefab", "VoltaStormBolt");
        // The bolt clone loses its orb component and gets a one-second timed lifetime instead.
        var effect = Strike.GetComponent<OrbEffect>(); if (effect) Object.DestroyImmediate(effect);
        Lifetime(Strike, 1f);
        Burst = Clone("RoR2/Base/LightningStrikeOnHit/SimpleLightningStrikeImpact.prefab", "VoltaStormImpact");
        // The sound name is read from the untouched native prefab, because Clone blanks every
        // sound on the copies.
        var native = Load("RoR2/Base/LightningStrikeOnHit/SimpleLightningStrikeImpact.prefab").GetComponent<EffectComponent>();
        ThunderEvent = native ? native.soundName : null;
        if (string.IsNullOrEmpty(ThunderEvent)) throw new System.InvalidOperationException("Charged Perforator impact sound is unavailable.");
        // Only the impact template plays the sound, so each strike makes one thunder sound.
        Component(Burst).soundName = ThunderEvent;
        Lifetime(Burst, 3f);
        foreach (var fx in new[] { Strike, Burst })
        {
            (fx.GetComponent<VFXAttributes>() ?? fx.AddComponent<VFXAttributes>()).DoNotPool = true;
            if (!ContentAddition.AddEffect(fx)) throw new System.InvalidOperationException("Cannot register " + fx.name);
        }
    }

    static GameObject Load(string key)
    {
        var prefab = Addressables.LoadAssetAsync<GameObject>(key).WaitForCompletion();
        if (!prefab) throw new System.InvalidOperationException("Missing native effect: " + key);
        return prefab;
    }

    static GameObject Clone(string key, string name)
    {
        var copy = Object.Instantiate(Load(key), storage); copy.name = name; copy.SetActive(true);
        // Keep the native lightning sound, but choose playback explicitly per spawn below.
        foreach (var component in copy.GetComponentsInChildren<EffectComponent>(true)) component.soundName = "";
        // DestroyImmediate removes the component now, before the template is registered, rather
        // than at the end of the frame.
        foreach (var sound in copy.GetComponentsInChildren<AkEvent>(true)) Object.DestroyImmediate(sound);
        Component(copy).soundName = "";
        return copy;
    }

    static EffectComponent Component(GameObject obj) =>
        obj.GetComponent<EffectComponent>() ?? obj.AddComponent<EffectComponent>();

    static void Lifetime(GameObject obj, float seconds) =>
        (obj.GetComponent<DestroyOnTimer>() ?? obj.AddComponent<DestroyOnTimer>()).duration = seconds;

    internal static void Emit(GameObject prefab, EffectData data)
    {
        // Passing true also sends the effect to clients.
        if (prefab) EffectManager.SpawnEffect(prefab, data, true);
    }
}

internal sealed class StormStrikeOrb : Orb
{
    internal GameObject attacker;
    internal TeamIndex team;
    internal float damage;
    internal float delay;
    internal bool crit;
    internal ProcChainMask mask;
    bool struck;

    /// <summary>
    /// The orb's duration is set to its delay, so OnArrival runs that many seconds after the orb is
    /// added.
    /// </summary>
    public override void Begin() => duration = delay;

    public override void OnArrival()
    {
        // The struck flag blocks a second arrival, and a destroyed attacker cancels the blast.
        if (struck || !NetworkServer.active || !attacker) return;
        struck = true;
        ChargeEffects.Emit(ChargeEffects.Strike, new EffectData { origin = origin, scale = 1f });
        ChargeEffects.Emit(ChargeEffects.Burst, new EffectData { origin = origin, scale = 1f });
        // A proc coefficient of 0 fails HeavyHit and the mask carries the ring proc, so a blast
        // cannot trigger further strikes. With no falloff, every target within 5 m takes full
        // damage.
        new BlastAttack
        {
            attacker = attacker, inflictor = attacker, teamIndex = team,
            attackerFiltering = AttackerFiltering.NeverHitSelf,
            position = origin, radius = Balance.BlastRadius, baseDamage = damage, baseForce = 0f,
            crit = crit, damageColorIndex = DamageColorIndex.Item,
            damageType = (DamageTypeExtended)8192, procChainMask = mask, procCoefficient = 0f,
            falloffModel = BlastAttack.FalloffModel.None
        }.Fire();
    }
}
