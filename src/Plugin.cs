/*
 * Plugin entry point that builds a green-tier item modeled on a native ring, along with its
 * stackable cooldown buff, texts and visuals, then hooks server damage so each dealt hit goes
 * through ChainEffect.Apply. Effect templates are registered first, so they exist before any
 * damage can occur. Display rules depend on catalog indices, so they are added only after the game
 * finishes loading. Both hooks are removed on destroy.
 */
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using R2API;
using R2API.Utils;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace VoltasBand;

[BepInPlugin(PluginGuid, "Volta's Band", Version)]
[BepInDependency("com.bepis.r2api.content_management", BepInDependency.DependencyFlags.HardDependency)]
[BepInDependency("com.bepis.r2api.language", BepInDependency.DependencyFlags.HardDependency)]
[BepInDependency("com.bepis.r2api.prefab", BepInDependency.DependencyFlags.HardDependency)]
[NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]
public sealed class Plugin : BaseUnityPlugin
{
    public const string PluginGuid = "obdeza.voltasband";
    public const string Version = "0.3.1";
    /// <summary>
    /// These are set once in Awake and read by the damage hook and by Visuals.AddDisplays.
    /// SourceItem is the native ring whose icon, model and display rules are recolored.
    /// </summary>
    internal static ItemDef Item, SourceItem; internal static BuffDef Cooldown;
    ConfigEntry<bool> logProcs;

    void Awake()
    {
        logProcs = Config.Bind("Debug", "LogActivations", false, "Log each activation for gameplay verification.");
        ChargeEffects.Register();
        Logger.LogInfo("Charged Perforator sound: " + ChargeEffects.ThunderEvent);
        SourceItem = Visuals.Load<ItemDef>("RoR2/Base/ElementalRings/IceRing.asset");
        // The icon is a recolored copy of the native ring sprite, converted in icon mode so that
        // rarity-green pixels keep their color.
        var icon = Visuals.LightningIcon(Visuals.Load<Sprite>(SourceItem.pickupIconSpriteReference.RuntimeKey));
        Item = ScriptableObject.CreateInstance<ItemDef>(); Item.name = "VoltasBand";
        Item.nameToken = "VOLTAS_BAND_NAME"; Item.pickupToken = "VOLTAS_BAND_PICKUP";
        Item.descriptionToken = "VOLTAS_BAND_DESCRIPTION"; Item.loreToken = "VOLTAS_BAND_LORE";
        // The tier is written through the non-public _itemTierDef field. A missing field or a
        // missing tier asset makes Awake throw instead of leaving the item untiered.
        var tierField = typeof(ItemDef).GetField("_itemTierDef", BindingFlags.NonPublic | BindingFlags.Instance);
        if (tierField == null) throw new System.MissingFieldException("ItemDef._itemTierDef");
        var greenTier = Addressables.LoadAssetAsync<ItemTierDef>("RoR2/Base/Common/Tier2Def.asset").WaitForCompletion();
        if (!greenTier) throw new System.InvalidOperationException("Green item tier asset missing.");
        tierField.SetValue(Item, greenTier); Item.canRemove = true; Item.hidden = false;
        Item.tags = new[] { ItemTag.Damage }; Item.pickupIconSprite = icon;
        Item.pickupModelPrefab = Visuals.LightningPrefab(Visuals.Load<GameObject>(SourceItem.pickupModelReference.RuntimeKey), "PickupVoltasBand");
        Cooldown = ScriptableObject.CreateInstance<BuffDef>(); Cooldown.name = "VoltasBandCooldown";
        Cooldown.iconSprite = Visuals.LoadIcon(); Cooldown.buffColor = new Color(0.30f, 0.85f, 1f);
        // canStack lets ChainEffect's ten timed stacks coexist, so the stack count shows the
        // seconds left.
        Cooldown.canStack = true; Cooldown.isDebuff = false; Cooldown.isCooldown = true;
        Cooldown.ignoreGrowthNectar = true; Cooldown.itemAssociation = new[] { Item };
        // If either registration fails, Awake throws before any hook is attached.
        if (!ContentAddition.AddItemDef(Item) || !ContentAddition.AddBuffDef(Cooldown))
            throw new System.InvalidOperationException("Volta's Band content registration failed.");
        LanguageAPI.Add(Item.nameToken, "Volta's Band");
        LanguageAPI.Add(Item.pickupToken, "High damage hits call down two storm strikes. Recharges over time.");
        LanguageAPI.Add(Item.descriptionToken, "Hits that deal <style=cIsDamage>400% damage or more</style> call down <style=cIsDamage>two storm strikes</style> at the impact point, <style=cIsUtility>0.5 seconds</style> apart. Each strike deals <style=cIsDamage>150%</style> <style=cStack>(+150% per stack)</style> TOTAL damage within <style=cIsDamage>5m</style>. Recharges every <style=cIsUtility>10 seconds</style>.");
        LanguageAPI.Add(Item.loreToken, "The ring was cold when they found it.\n\nVolta held it to the light and watched a pale thread leap between its broken edges. Across the room, every compass turned.\n\n\"Distance,\" she wrote, \"is only a question of what stands between.\"");
        // The hooks are attached last, after every definition exists.
        GlobalEventManager.onServerDamageDealt += OnDamage;
        RoR2Application.onLoad += VerifyCatalog;
        Logger.LogInfo("Volta's Band " + Version + " loaded: green, two fixed storm strikes 0.5s apart, 5m blasts, 150% (+150%) per strike, 10s cooldown.");
    }

    void VerifyCatalog()
    {
        // Indices stay None if the catalogs never took the definitions, and the tier check
        // confirms that the reflected tier field took effect.
        if (Item.itemIndex == ItemIndex.None || Cooldown.buffIndex == BuffIndex.None || Item.tier != ItemTier.Tier2)
        {
            Logger.LogError("Volta's Band is missing from a content catalog.");
            return;
        }
        // This runs here because display rules are looked up by the source item's catalog index,
        // which exists only after loading.
        int displaySets = Visuals.AddDisplays();
        Logger.LogInfo("Catalog ready: VoltasBand=" + Item.itemIndex + "; tier=" + Item.tier + "; cooldown=" + Cooldown.buffIndex + "; native band display rule sets=" + displaySets);
    }

    void OnDamage(DamageReport report)
    {
        // Logs only when strikes were queued and the LogActivations setting is on.
        if (ChainEffect.Apply(report, Item, Cooldown) && logProcs.Value)
            Logger.LogInfo("Volta's Band activated by " + report.attackerBody.name + " at " + report.damageInfo.position);
    }

    void OnDestroy()
    {
        // Unhooks both static events so the destroyed plugin leaves no handlers behind.
        GlobalEventManager.onServerDamageDealt -= OnDamage;
        RoR2Application.onLoad -= VerifyCatalog;
    }
}
