// Stand-in for the game (RoR2, RoR2.Orbs) and Wwise's AkEvent: blank placeholder content built in
// code, the catalogs and language, the damage event, a game clock with timed buffs and orbs, and a
// record of the effects and blasts that the game would show. It is not the game: nothing is
// rendered, simulated or networked.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RoR2.Orbs;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using UnityEngine.Rendering;

/// <summary>
/// Plays nothing, unlike Wwise's AkEvent, which posts its sound event when triggered.
/// </summary>
public sealed class AkEvent : MonoBehaviour { }

namespace RoR2
{
    public enum ItemTier { Tier1, Tier2, Tier3, NoTier }
    public enum ItemTag { Damage }
    public enum ItemIndex { None = -1 }
    public enum BuffIndex { None = -1 }
    public enum TeamIndex { None = -1, Neutral, Player, Monster }
    public enum ProcType { Rings }
    public enum DamageColorIndex { Default, Item }
    public enum DamageTypeExtended { Generic }
    public enum AttackerFiltering { Default, NeverHitSelf }

    public sealed class ItemTierDef : ScriptableObject { public ItemTier tier; }

    public sealed class ItemDef : ScriptableObject
    {
        public string nameToken, pickupToken, descriptionToken, loreToken; public bool canRemove, hidden; public ItemTag[] tags;
        public Sprite pickupIconSprite; public GameObject pickupModelPrefab; public ItemIndex itemIndex = ItemIndex.None;
        public AssetReference pickupIconSpriteReference, pickupModelReference;
        ItemTierDef _itemTierDef = null;
        public ItemTier tier => _itemTierDef ? _itemTierDef.tier : ItemTier.NoTier;
    }

    public sealed class BuffDef : ScriptableObject
    {
        public Sprite iconSprite; public Color buffColor; public bool canStack, isDebuff, isCooldown, ignoreGrowthNectar;
        public ItemDef[] itemAssociation; public BuffIndex buffIndex = BuffIndex.None;
    }

    public struct ProcChainMask
    {
        uint mask;
        public bool HasProc(ProcType type) => (mask & 1u << (int)type) != 0;
        public void AddProc(ProcType type) => mask |= 1u << (int)type;
    }

    public class DotController { public enum DotIndex { None = -1, Bleed } }

    public sealed class DamageInfo
    {
        public float damage, procCoefficient = 1f; public Vector3 position; public bool crit, rejected, delayedDamageSecondHalf;
        public DotController.DotIndex dotIndex = DotController.DotIndex.None; public ProcChainMask procChainMask;
    }

    public sealed class DamageReport
    {
        public DamageInfo damageInfo; public CharacterBody attackerBody, victimBody; public HealthComponent victim;
        public TeamIndex attackerTeamIndex, victimTeamIndex; public float damageDealt;

        // Built as the game does for a hit, the teams taken from the bodies.
        public DamageReport(DamageInfo damageInfo, CharacterBody attacker, CharacterBody victim)
        {
            this.damageInfo = damageInfo; attackerBody = attacker; victimBody = victim; this.victim = victim.gameObject.GetComponent<HealthComponent>();
            // damageDealt is the raw damage here; in the game it is the amount left after the
            // victim's reductions.
            attackerTeamIndex = attacker.teamIndex; victimTeamIndex = victim.teamIndex; damageDealt = damageInfo.damage;
        }
    }

    public static class GlobalEventManager
    {
        public static Action<DamageReport> onServerDamageDealt;
        // The game raises this on the server for each damage dealt.
        public static void ServerDamageDealt(DamageReport report) => onServerDamageDealt?.Invoke(report);
    }

    /// <summary>
    /// Holds no health and takes no damage, unlike the game's component.
    /// </summary>
    public sealed class HealthComponent : MonoBehaviour { }

    public sealed class Inventory : MonoBehaviour
    {
        readonly Dictionary<ItemDef, int> counts = new();
        public void GiveItem(ItemDef item, int count) => counts[item] = GetItemCountEffective(item) + count;
        public int GetItemCountEffective(ItemDef item) => counts.TryGetValue(item, out var count) ? count : 0;
    }

    public sealed class CharacterBody : MonoBehaviour
    {
        readonly List<(BuffDef buff, float end)> timedBuffs = new();
        public Inventory inventory; public float damage; public TeamIndex teamIndex;
        void Awake() => inventory = gameObject.GetComponent<Inventory>();
        // Each stack ends on its own once the game clock reaches its time.
        public void AddTimedBuff(BuffDef buff, float duration) => timedBuffs.Add((buff, Run.time + duration));
        public int GetBuffCount(BuffDef buff) => timedBuffs.Count(t => t.buff == buff && t.end > Run.time);
        public bool HasBuff(BuffDef buff) => GetBuffCount(buff) > 0;
    }

    // The game clock: the host advances it, and queued orbs arrive in order as their time comes.
    public static class Run
    {
        public static float time;

        public static void Advance(float seconds)
        {
            float end = time + seconds; var manager = OrbManager.instance;
            while (manager && manager.orbs.Count > 0)
            {
                var next = manager.orbs.OrderBy(o => o.arrival).First();
                if (next.arrival > end) break;
                manager.orbs.Remove(next); time = next.arrival; next.orb.OnArrival();
            }
            time = end;
        }
    }

    public sealed class EffectData { public Vector3 origin; public float scale = 1f; }
    public sealed class EffectComponent : MonoBehaviour { public string soundName; }
    public sealed class VFXAttributes : MonoBehaviour { public bool DoNotPool; }
    public sealed class DestroyOnTimer : MonoBehaviour { public float duration; }
    public sealed class OrbEffect : MonoBehaviour { }

    public static class EffectManager
    {
        public static readonly List<(float time, string prefab, Vector3 origin, float scale, string sound)> spawned = new();

        // An effect never added to the catalog is refused, as the game does.
        public static void SpawnEffect(GameObject prefab, EffectData data, bool transmit)
        {
            // Only the time, name, position, scale and sound are recorded; no effect object is
            // made or played, where the game spawns the prefab.
            if (RoR2Application.effects.Contains(prefab))
                spawned.Add((Run.time, prefab.name, data.origin, data.scale, prefab.GetComponent<EffectComponent>()?.soundName));
        }
    }

    public sealed class BlastAttack
    {
        public enum FalloffModel { None, Linear }
        public static readonly List<(float time, BlastAttack blast)> fired = new();
        public GameObject attacker, inflictor; public TeamIndex teamIndex; public AttackerFiltering attackerFiltering;
        public Vector3 position; public float radius, baseDamage, baseForce, procCoefficient = 1f; public bool crit;
        public DamageColorIndex damageColorIndex; public DamageTypeExtended damageType; public ProcChainMask procChainMask;
        public FalloffModel falloffModel = FalloffModel.Linear;
        /// <summary>
        /// Only records the blast with the clock time; in the game a blast finds and damages the
        /// bodies within its radius.
        /// </summary>
        public void Fire() => fired.Add((Run.time, this));
    }

    public static class BodyCatalog { public static readonly List<GameObject> allBodyPrefabs = new(); }

    public sealed class CharacterModel : MonoBehaviour
    {
        public struct RendererInfo { public Material defaultMaterial; public AssetReference defaultMaterialAddress; }
        public ItemDisplayRuleSet itemDisplayRuleSet;
    }

    public sealed class ItemDisplay : MonoBehaviour
    {
        public CharacterModel.RendererInfo[] rendererInfos;
        public bool canBeEliteRecolored = true;
    }

    public struct ItemDisplayRule { public GameObject followerPrefab; public AssetReference followerPrefabAddress; }
    public struct DisplayRuleGroup { public ItemDisplayRule[] rules; }

    public sealed class ItemDisplayRuleSet : ScriptableObject
    {
        readonly Dictionary<ItemDef, DisplayRuleGroup> groups = new();
        readonly Dictionary<ItemIndex, DisplayRuleGroup> runtime = new();
        public void SetDisplayRuleGroup(ItemDef item, DisplayRuleGroup group) => groups[item] = group;
        public DisplayRuleGroup GetItemDisplayRuleGroup(ItemIndex index) => runtime.TryGetValue(index, out var group) ? group : default;

        // Lookups answer from these, so a group set later counts only once they are rebuilt.
        public void GenerateRuntimeValues()
        {
            runtime.Clear();
            foreach (var pair in groups) runtime[pair.Key.itemIndex] = pair.Value;
        }
    }

    public static class ItemCatalog { public static ItemDef Find(string name) => RoR2Application.items.Find(i => i.name == name); }
    public static class BuffCatalog { public static BuffDef Find(string name) => RoR2Application.buffs.Find(b => b.name == name); }

    public static class Language
    {
        internal static readonly Dictionary<string, string> strings = new();
        public static string GetString(string token) => strings.TryGetValue(token, out var text) ? text : token;
    }

    public static class RoR2Application
    {
        const string Rings = "RoR2/Base/ElementalRings/", IconKey = Rings + "texIceRingIcon.png",
            ModelKey = Rings + "PickupIceRing.prefab", DisplayKey = Rings + "DisplayIceRing.prefab", RunesKey = Rings + "matIceRingRunes.mat";
        public static Action onLoad;
        internal static readonly List<ItemDef> items = new();
        internal static readonly List<BuffDef> buffs = new();
        internal static readonly List<GameObject> effects = new();
        static ItemDef iceRing;

        // Starts the game afresh with its placeholder content, so every run and test begins alike.
        public static void Boot()
        {
            onLoad = null; GlobalEventManager.onServerDamageDealt = null; OrbManager.instance = null; NetworkServer.active = false;
            Run.time = 0f; RenderTexture.active = null; SystemInfo.graphicsDeviceType = GraphicsDeviceType.Vulkan;
            foreach (var list in new IList[] { items, buffs, effects, EffectManager.spawned, BlastAttack.fired, BodyCatalog.allBodyPrefabs }) list.Clear();
            Language.strings.Clear(); var assets = Addressables.assets; assets.Clear();
            Effect("SimpleLightningStrikeOrbEffect", "Play_lightning_bolt", typeof(OrbEffect));
            Effect("SimpleLightningStrikeImpact", "Play_lightning_impact");
            var icon = new Texture2D(16, 16, TextureFormat.RGBA32, false) { name = "texIceRingIcon" };
            // A rarity-green backdrop below, a white ring above.
            for (int i = 0; i < icon.pixels.Length; ++i) icon.pixels[i] = i < 128 ? new Color32(40, 160, 60, 255) : new Color32(255, 255, 255, 255);
            assets[IconKey] = Sprite.Create(icon, new Rect(0, 0, 16, 16), new Vector2(.5f, .5f));
            var gem = Paint("matIceRingGemstone"); gem.SetColor("_EmColor", new Color(.2f, .6f, 1f)); gem.SetTexture("_EmTex", icon);
            gem.SetFloat("_EmPower", 1f); gem.SetFloat("_FresnelBoost", 1f);
            var model = new GameObject("PickupIceRing", typeof(Light)); model.GetComponent<Light>().color = new Color(.5f, .8f, 1f);
            var mesh = new GameObject("mdlIceRing", typeof(Renderer)); mesh.transform.SetParent(model.transform);
            mesh.GetComponent<Renderer>().sharedMaterials = new[] { gem, Paint("matIceRing") };
            assets[ModelKey] = model; assets[RunesKey] = Paint("matIceRingRunes");
            var display = new GameObject("DisplayIceRing", typeof(ItemDisplay)); assets[DisplayKey] = display;
            display.GetComponent<ItemDisplay>().rendererInfos = new[]
                { new CharacterModel.RendererInfo { defaultMaterial = gem }, new CharacterModel.RendererInfo { defaultMaterialAddress = new(RunesKey) } };
            assets[Rings + "IceRing.asset"] = iceRing = new ItemDef { name = "IceRing", pickupIconSpriteReference = new(IconKey), pickupModelReference = new(ModelKey) };
            assets["RoR2/Base/Common/Tier2Def.asset"] = new ItemTierDef { tier = ItemTier.Tier2 };
            // Two bodies share a rule set with the display given directly, one names it by address,
            // and one does not show the ice ring.
            var shared = Shows(new ItemDisplayRule { followerPrefab = display });
            Body("PlayerBody", shared); Body("AllyBody", shared);
            Body("DroneBody", Shows(new ItemDisplayRule { followerPrefabAddress = new(DisplayKey) }));
            Body("MonsterBody", new ItemDisplayRuleSet());

            void Effect(string name, string sound, params Type[] parts)
            {
                var prefab = new GameObject(name, parts.Append(typeof(EffectComponent)).Append(typeof(AkEvent)).ToArray());
                prefab.GetComponent<EffectComponent>().soundName = sound; assets["RoR2/Base/LightningStrikeOnHit/" + name + ".prefab"] = prefab;
            }
            Material Paint(string name)
            {
                var material = new Material { name = name }; material.SetColor("_Color", new Color(.6f, .8f, 1f));
                material.SetTexture("_MainTex", icon); return material;
            }
            ItemDisplayRuleSet Shows(ItemDisplayRule rule)
            {
                var set = new ItemDisplayRuleSet(); set.SetDisplayRuleGroup(iceRing, new DisplayRuleGroup { rules = new[] { rule } }); return set;
            }
            void Body(string name, ItemDisplayRuleSet rules)
            {
                var body = new GameObject(name, typeof(CharacterModel)); body.GetComponent<CharacterModel>().itemDisplayRuleSet = rules;
                BodyCatalog.allBodyPrefabs.Add(body);
            }
        }

        // The game finishing its load: catalog indices for the ice ring and what was added, display
        // runtime values, then onLoad.
        public static void FinishLoad()
        {
            var all = items.Prepend(iceRing).ToList();
            for (int i = 0; i < all.Count; ++i) all[i].itemIndex = (ItemIndex)i;
            for (int i = 0; i < buffs.Count; ++i) buffs[i].buffIndex = (BuffIndex)i;
            foreach (var model in BodyCatalog.allBodyPrefabs.SelectMany(b => b.GetComponentsInChildren<CharacterModel>(true)))
                model.itemDisplayRuleSet.GenerateRuntimeValues();
            onLoad?.Invoke();
        }
    }
}

namespace RoR2.Orbs
{
    public abstract class Orb
    {
        public Vector3 origin;
        public float duration;
        public virtual void Begin() { }
        public virtual void OnArrival() { }
    }

    // There while a run has one; orbs arrive through Run.Advance.
    public sealed class OrbManager : MonoBehaviour
    {
        public static OrbManager instance;
        internal readonly List<(float arrival, Orb orb)> orbs = new();
        void Awake() => instance = this;
        public void AddOrb(Orb orb) { orb.Begin(); orbs.Add((Run.time + orb.duration, orb)); }
    }
}
