// Stand-in for the generated hook assemblies (On.*): each event wraps the game's own work, the
// hook added last running outermost.
using System.Collections.Generic;
using GenericPickupController = RoR2.GenericPickupController;
using StandIn;

namespace On.RoR2
{
    public static class HealthComponent
    {
        public delegate void orig_TakeDamage(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        public delegate void hook_TakeDamage(orig_TakeDamage orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);

        static readonly List<hook_TakeDamage> hooks = new List<hook_TakeDamage>();

        public static event hook_TakeDamage TakeDamage { add => hooks.Add(value); remove => hooks.Remove(value); }

        internal static void Run(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo, orig_TakeDamage own)
        {
            orig_TakeDamage call = own;
            foreach (hook_TakeDamage hook in hooks.ToArray())
            {
                orig_TakeDamage inner = call;
                call = (s, d) => hook(inner, s, d);
            }
            call(self, damageInfo);
        }
    }
}

namespace On.RoR2.Artifacts
{
    public static class CommandArtifactManager
    {
        public delegate void orig_OnDropletHitGroundServer(ref GenericPickupController.CreatePickupInfo createPickupInfo, ref bool shouldSpawn);
        public delegate void hook_OnDropletHitGroundServer(orig_OnDropletHitGroundServer orig, ref GenericPickupController.CreatePickupInfo createPickupInfo, ref bool shouldSpawn);

        static readonly List<hook_OnDropletHitGroundServer> hooks = new List<hook_OnDropletHitGroundServer>();

        public static event hook_OnDropletHitGroundServer OnDropletHitGroundServer { add => hooks.Add(value); remove => hooks.Remove(value); }

        internal static void Run(ref GenericPickupController.CreatePickupInfo createPickupInfo, ref bool shouldSpawn)
        {
            orig_OnDropletHitGroundServer call = TurnIntoCommandChoice;
            foreach (hook_OnDropletHitGroundServer hook in hooks.ToArray())
            {
                orig_OnDropletHitGroundServer inner = call;
                call = (ref GenericPickupController.CreatePickupInfo info, ref bool spawn) => hook(inner, ref info, ref spawn);
            }
            call(ref createPickupInfo, ref shouldSpawn);
        }

        /// <summary>The artifact's own work: the drop becomes a command choice instead of a pickup.</summary>
        static void TurnIntoCommandChoice(ref GenericPickupController.CreatePickupInfo createPickupInfo, ref bool shouldSpawn)
        {
            // Only logs in this stub. The game spawns a command cube in place of the pickup.
            shouldSpawn = false;
            Log.Write($"command choice {(global::RoR2.PickupCatalog.GetItemDef(createPickupInfo.pickupIndex).name)} at {createPickupInfo.position}");
        }
    }
}
