// Stand-in host: what the game does for the player around the plug-in. It loads plug-ins, keeps
// the catalogs and language table, starts a run, spawns enemies, feeds the input and hands out
// pickups.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using RoR2;
using RoR2.Skills;
using RoR2.UI;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    public static class Catalog
    {
        public static readonly List<GameObject> bodies = new List<GameObject>(), masters = new List<GameObject>(), projectiles = new List<GameObject>(), effects = new List<GameObject>();
        public static readonly List<SkillDef> skillDefs = new List<SkillDef>();
        public static readonly List<SkillFamily> skillFamilies = new List<SkillFamily>();
        public static readonly List<BuffDef> buffs = new List<BuffDef>();
        public static readonly List<ItemDef> items = new List<ItemDef>();
        public static readonly List<SurvivorDef> survivors = new List<SurvivorDef>();
        public static readonly List<Type> entityStates = new List<Type>();
    }

    public static class Language
    {
        public static readonly Dictionary<string, string> table = new Dictionary<string, string>();

        public static string Get(string token) => token != null && table.TryGetValue(token, out string text) ? text : token;
    }

    public static class Chainloader
    {
        /// <summary>Fills the plug-in table for every plug-in class given, then adds each to a new world object.</summary>
        public static void Load(params Type[] pluginTypes)
        {
            foreach (Type type in pluginTypes)
            {
                var metadata = type.GetCustomAttribute<BepInPlugin>();
                BepInEx.Bootstrap.Chainloader.PluginInfos[metadata.GUID] = new PluginInfo { Metadata = metadata };
            }
            foreach (Type type in pluginTypes)
            {
                var metadata = type.GetCustomAttribute<BepInPlugin>();
                var holder = new GameObject(metadata.Name);
                World.persistent.Add(holder);
                BepInEx.Bootstrap.Chainloader.PluginInfos[metadata.GUID].Instance = (BaseUnityPlugin)holder.AddComponent(type);
            }
        }
    }

    internal static class Targets
    {
        /// <summary>The nearest other living body along the ray, within its length and radius (+1 for the body).</summary>
        internal static CharacterBody FirstAlong(GameObject owner, Ray ray, float maxDistance, float radius, out float distance)
        {
            CharacterBody best = null;
            distance = float.MaxValue;
            foreach (CharacterBody body in World.FindAll<CharacterBody>())
            {
                HealthComponent health = body.healthComponent;
                if (body.gameObject == owner || !health || !health.alive) continue;
                float along = Vector3.Dot(body.corePosition - ray.origin, ray.direction);
                if (along < 0f || along > maxDistance || along >= distance) continue;
                if ((ray.GetPoint(along) - body.corePosition).magnitude > radius + 1f) continue;
                best = body;
                distance = along;
            }
            return best;
        }
    }

    public static class Game
    {
        public static bool commandArtifact;
        public static CharacterBody player;
        public enum Button { Primary, Secondary, Utility, Special, Jump, Forward }

        /// <summary>A new run: the world is emptied (the catalogs stay) and the survivor is spawned by a player master.</summary>
        public static CharacterBody StartRun(SurvivorDef survivor, uint skin = 0)
        {
            World.Reset();
            commandArtifact = false;
            CrosshairUtils.requests.Clear();
            player = Spawn(survivor.bodyPrefab, Vector3.zero, skin);
            World.Tick();
            return player;
        }

        /// <summary>A master with an inventory, and its body from the prefab.</summary>
        public static CharacterBody Spawn(GameObject bodyPrefab, Vector3 position, uint skin = 0)
        {
            var master = new GameObject("PlayerMaster").AddComponent<CharacterMaster>();
            master.gameObject.AddComponent<Inventory>();
            master.bodyPrefab = bodyPrefab;
            CharacterBody body = World.Copy(bodyPrefab, bodyPrefab.name + "(Clone)", false, null, position).GetComponent<CharacterBody>();
            body.skinIndex = skin;
            body.master = master;
            master.body = body;
            Log.Write($"spawn {body.name} ({Language.Get(body.baseNameToken)}), skin {skin}");
            return body;
        }

        /// <summary>An enemy body with the given health, 10 units ahead along the player's aim.</summary>
        public static CharacterBody SpawnEnemy(float health = 100f)
        {
            Ray aim = player.GetComponent<InputBankTest>().GetAimRay();
            var enemy = new GameObject("Enemy");
            enemy.transform.position = aim.GetPoint(10f);
            var body = enemy.AddComponent<CharacterBody>();
            body.baseMaxHealth = health;
            enemy.AddComponent<HealthComponent>();
            body.RecalculateStats();
            body.healthComponent.health = health;
            Log.Write($"enemy {enemy.name} at {enemy.transform.position}, health {health:0.##}");
            return body;
        }

        /// <summary>An enemy (the nearest living one, if any) hits the player.</summary>
        public static void Hurt(float amount)
        {
            CharacterBody attacker = World.FindAll<CharacterBody>().FirstOrDefault(b => b != player && b.healthComponent && b.healthComponent.alive);
            player.healthComponent.TakeDamage(new DamageInfo { attacker = attacker ? attacker.gameObject : null, damage = amount, position = player.corePosition });
        }

        /// <summary>Holds a button that long (at least one tick), then lets go for one tick.</summary>
        public static void Hold(Button button, float seconds)
        {
            for (int i = 0, n = Math.Max(1, World.Ticks(seconds)); i < n; i++) Step(button);
            Step(null);
        }

        public static void Wait(float seconds)
        {
            for (int i = 0, n = World.Ticks(seconds); i < n; i++) Step(null);
        }

        static void Step(Button? held)
        {
            foreach (InputBankTest input in World.FindAll<InputBankTest>())
            {
                bool mine = input.gameObject == player.gameObject;
                input.skill1.PushState(mine && held == Button.Primary);
                input.skill2.PushState(mine && held == Button.Secondary);
                input.skill3.PushState(mine && held == Button.Utility);
                input.skill4.PushState(mine && held == Button.Special);
                input.jump.PushState(mine && held == Button.Jump);
                input.moveVector = mine && held == Button.Forward ? Vector3.forward : Vector3.zero;
            }
            World.Tick();
        }

        /// <summary>The player takes every pickup lying in the world.</summary>
        public static void TakePickups()
        {
            foreach (GenericPickupController pickup in World.FindAll<GenericPickupController>())
            {
                ItemDef item = PickupCatalog.GetItemDef(pickup.pickupIndex);
                Log.Write($"pickup {item.name} taken by {player.name}");
                Object.Destroy(pickup.gameObject);
                player.inventory.GiveItem(item);
            }
        }

        public static string Crosshair(CharacterBody body) =>
            CrosshairUtils.requests.LastOrDefault(r => r.body == body)?.prefab.name ?? "default";
    }
}
