// Stand-in for R2API (R2API, R2API.Utils, R2API.Networking): prefab cloning, language tokens,
// skins, content registration, sound banks and the stat hook.
using System;
using System.Collections.Generic;
using RoR2;
using StandIn;
using UnityEngine;

namespace R2API
{
    public static class PrefabAPI
    {
        /// <summary>
        /// registerNetwork is ignored in this stub; R2API registers the clone as a network prefab
        /// when it is true.
        /// </summary>
        public static GameObject InstantiateClone(GameObject g, string nameToSet, bool registerNetwork = true) => World.Copy(g, nameToSet, true);
    }

    public static class LanguageAPI
    {
        public static void Add(string key, string value) => Language.table[key] = value;
    }

    public static class LoadoutAPI
    {
        public struct SkinDefInfo
        {
            public SkinDef[] BaseSkins;
            public Sprite Icon;
            public string NameToken;
            public UnlockableDef UnlockableDef;
            public GameObject RootObject;
            public CharacterModel.RendererInfo[] RendererInfos;
            public SkinDef.MeshReplacement[] MeshReplacements;
            public SkinDef.GameObjectActivation[] GameObjectActivations;
            public SkinDef.ProjectileGhostReplacement[] ProjectileGhostReplacements;
            public SkinDef.MinionSkinReplacement[] MinionSkinReplacements;
            public string Name;
        }

        /// <summary>
        /// Base skins, mesh, ghost and minion replacements and the unlockable are dropped in this
        /// stub; R2API's version copies them into the SkinDef.
        /// </summary>
        public static SkinDef CreateNewSkinDef(SkinDefInfo skin)
        {
            var skinDef = ScriptableObject.CreateInstance<SkinDef>();
            skinDef.name = skin.Name;
            skinDef.nameToken = skin.NameToken;
            skinDef.icon = skin.Icon;
            skinDef.rootObject = skin.RootObject;
            skinDef.rendererInfos = skin.RendererInfos;
            skinDef.gameObjectActivations = skin.GameObjectActivations;
            return skinDef;
        }
    }

    public static class ContentAddition
    {
        public static bool AddBody(GameObject bodyPrefab) => Add(Catalog.bodies, bodyPrefab);
        public static bool AddMaster(GameObject masterPrefab) => Add(Catalog.masters, masterPrefab);
        public static bool AddProjectile(GameObject projectilePrefab) => Add(Catalog.projectiles, projectilePrefab);
        public static void AddEffect(GameObject effectPrefab) => Add(Catalog.effects, effectPrefab);
        public static bool AddSkillDef(RoR2.Skills.SkillDef skillDef) => Add(Catalog.skillDefs, skillDef);
        public static bool AddSkillFamily(RoR2.Skills.SkillFamily skillFamily) => Add(Catalog.skillFamilies, skillFamily);
        public static bool AddBuffDef(BuffDef buffDef) => Add(Catalog.buffs, buffDef);
        public static bool AddSurvivorDef(SurvivorDef survivorDef) => Add(Catalog.survivors, survivorDef);

        public static bool AddItemDef(ItemDef itemDef)
        {
            itemDef.itemIndex = (ItemIndex)Catalog.items.Count;
            return Add(Catalog.items, itemDef);
        }

        public static Type AddEntityState<T>(out bool wasAdded)
        {
            wasAdded = Add(Catalog.entityStates, typeof(T));
            return typeof(T);
        }

        static bool Add<T>(List<T> list, T item)
        {
            if (list.Contains(item)) return false;
            list.Add(item);
            return true;
        }
    }

    public static class SoundAPI
    {
        public static class SoundBanks
        {
            static readonly List<byte[]> banks = new List<byte[]>();

            /// <summary>
            /// The bank is only stored, and its id is its 1-based place in the list; R2API loads it
            /// into Wwise and returns the bank id Wwise gives.
            /// </summary>
            public static uint Add(byte[] bank)
            {
                banks.Add(bank);
                return (uint)banks.Count;
            }
        }
    }

    public static class RecalculateStatsAPI
    {
        public class StatHookEventArgs
        {
            public float healthMultAdd, regenMultAdd, moveSpeedMultAdd, damageMultAdd, attackSpeedMultAdd, critAdd;
        }

        public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);

        public static event StatHookEventHandler GetStatCoefficients;

        internal static StatHookEventArgs Collect(CharacterBody body)
        {
            var args = new StatHookEventArgs();
            GetStatCoefficients?.Invoke(body, args);
            return args;
        }
    }
}

namespace R2API.Utils
{
    public enum CompatibilityLevel { NoNeedForSync, EveryoneMustHaveMod }
    public enum VersionStrictness { DifferentModVersionsAreOk, EveryoneNeedSameModVersion }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class)]
    public class NetworkCompatibility : Attribute
    {
        public NetworkCompatibility(CompatibilityLevel compatibility = CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness versionStrictness = VersionStrictness.EveryoneNeedSameModVersion) { }
    }
}

namespace R2API.Networking
{
    /// <summary>Imported by the plug-in, nothing used.</summary>
    public static class NetworkingAPI { }
}

namespace R2API.Networking.Interfaces
{
    /// <summary>Imported by the plug-in, nothing used.</summary>
    public interface INetMessage { }
}
