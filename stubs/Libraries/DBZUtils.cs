// Stand-in for the DBZUtils plug-in (DBZUtils, DBZUtilities): the survivor voice catalog, the
// scene-prop table and the voice handler that plays a body's kill, hurt and death lines.
using System.Collections.Generic;
using BepInEx;
using RoR2;
using UnityEngine;

namespace DBZUtilities
{
    [BepInPlugin("com.Garterio.DBZUtils", "DBZUtils", "1.0.0")]
    public class DBZUtilsPlugin : BaseUnityPlugin { }
}

namespace DBZUtils
{
    public class DBZSurvivorDef : ScriptableObject
    {
        public uint attackVO, bossEncounterVO, bossKillVO, heavyHitVO, killVO, lightHitVO, skillVO, deathVO;
        public bool hasSkins;
    }

    public static class DBZSurvivorCatalog
    {
        internal static readonly Dictionary<string, DBZSurvivorDef> defs = new Dictionary<string, DBZSurvivorDef>();

        public static void AddDBZSurvivorDef(string bodyNameToken, DBZSurvivorDef def) => defs[bodyNameToken] = def;
    }

    public static class DBZSurvivors
    {
        public class TransformMemory
        {
            public Vector3 position;
        }

        public static readonly Dictionary<GameObject, TransformMemory> survivorSceneProps = new Dictionary<GameObject, TransformMemory>();
    }

    /// <summary>Plays the body's voice lines: its kills, the hits it takes and its death.</summary>
    public class VOHandler : MonoBehaviour
    {
        CharacterBody body;

        DBZSurvivorDef Def => DBZSurvivorCatalog.defs.TryGetValue(body.baseNameToken, out DBZSurvivorDef def) ? def : null;

        void OnEnable()
        {
            body = GetComponent<CharacterBody>();
            GlobalEventManager.onCharacterDeathGlobal += OnDeath;
            On.RoR2.HealthComponent.TakeDamage += OnTakeDamage;
        }

        void OnDisable()
        {
            GlobalEventManager.onCharacterDeathGlobal -= OnDeath;
            On.RoR2.HealthComponent.TakeDamage -= OnTakeDamage;
        }

        void OnDeath(DamageReport report)
        {
            if (Def == null) return;
            if (report.victimBody == body) AkSoundEngine.PostEvent(Def.deathVO, gameObject);
            else if (report.attackerBody == body) AkSoundEngine.PostEvent(Def.killVO, gameObject);
        }

        void OnTakeDamage(On.RoR2.HealthComponent.orig_TakeDamage orig, RoR2.HealthComponent self, DamageInfo damageInfo)
        {
            orig(self, damageInfo);
            if (self.body == body && Def != null && !damageInfo.rejected && self.alive) AkSoundEngine.PostEvent(Def.lightHitVO, gameObject);
        }
    }
}
