// Stand-in for R2API, the modding API beside BepInEx: hands content to the stand-in game's catalogs
// and language and clones prefabs. Network compatibility is only declared, as nothing is networked.
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using Object = UnityEngine.Object;

namespace R2API
{
    public static class ContentAddition
    {
        public static bool AddEffect(GameObject effect) => Add(RoR2Application.effects, effect);
        public static bool AddItemDef(ItemDef item) => Add(RoR2Application.items, item);
        public static bool AddBuffDef(BuffDef buff) => Add(RoR2Application.buffs, buff);

        // Null, or an asset already added, is refused.
        static bool Add<T>(List<T> catalog, T asset) where T : Object
        {
            if (!asset || catalog.Contains(asset)) return false;
            catalog.Add(asset); return true;
        }
    }

    public static class LanguageAPI
    {
        public static void Add(string token, string text) => Language.strings[token] = text;
    }

    public static class PrefabAPI
    {
        public static GameObject InstantiateClone(GameObject original, string name, bool registerNetwork)
        {
            var copy = Object.Instantiate(original, null); copy.name = name; return copy;
        }
    }
}

namespace R2API.Utils
{
    public enum CompatibilityLevel { NoNeedForSync, EveryoneMustHaveMod }
    public enum VersionStrictness { DifferentModVersionsAreOk, EveryoneNeedSameModVersion }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class)]
    public sealed class NetworkCompatibility : Attribute
    {
        public NetworkCompatibility(CompatibilityLevel level, VersionStrictness strictness) { }
    }
}
