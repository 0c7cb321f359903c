/*
 * Registers the game hooks behind the orb and car mechanics. Damage from a BulmaBehaviour body
 * tags the victim with one BulmaDamageHolder per attacker, and on death each tag may drop an orb
 * its attacker lacks. On the server, inventory changes attach a BulmaDragonBallHolder and start
 * the wish once every orb type is held. The stat hook turns wish item stacks into bonuses, and the
 * synced car health absorbs damage while the car buff is up. Each call to Hooks subscribes again,
 * so it should run once.
 */
using System.Collections.Generic;
using System.Linq;
using R2API;
using UnityEngine;
using RoR2;
using UnityEngine.Networking;

namespace Bulma
{
    class Hook
    {
        internal static void Hooks()
        {
            RecalculateStatsAPI.GetStatCoefficients += RecalculateStatsAPI_GetStatCoefficients;
            On.RoR2.HealthComponent.TakeDamage += HealthComponent_TakeDamage;
            GlobalEventManager.onCharacterDeathGlobal += GlobalEventManager_onCharacterDeathGlobal;
            CharacterBody.onBodyInventoryChangedGlobal += CharacterBody_onBodyInventoryChangedGlobal;
            On.RoR2.Artifacts.CommandArtifactManager.OnDropletHitGroundServer += CommandArtifactManager_OnDropletHitGroundServer;
        }

        /// <summary>
        /// For orb items, shouldSpawn is forced true and orig is skipped, so the Command artifact's
        /// handling does not apply to them. All other pickups go through orig unchanged.
        /// </summary>
        private static void CommandArtifactManager_OnDropletHitGroundServer(On.RoR2.Artifacts.CommandArtifactManager.orig_OnDropletHitGroundServer orig, ref GenericPickupController.CreatePickupInfo createPickupInfo, ref bool shouldSpawn)
        {
            foreach (var ball in Prefabs.dragonballs)
            {
                if (PickupCatalog.FindPickupIndex(ball.itemIndex) == createPickupInfo.pickupIndex)
                {
                    shouldSpawn = true;
                    return;
                }
            }
            orig(ref createPickupInfo, ref shouldSpawn);
        }

        private static void CharacterBody_onBodyInventoryChangedGlobal(CharacterBody body)
        {
            // Runs only on the server; clients never attach holders or start wishes here.
            if (NetworkServer.active)
            {
                List<ItemDef> allBalls = new List<ItemDef>();
                allBalls.AddRange(Prefabs.dragonballs);
                List<ItemDef> missing = new List<ItemDef>();
                // Starts with every orb type and loses each held one, so it ends up listing the
                // missing orbs.
                missing.AddRange(allBalls);
                bool got = false;
                foreach (var ball in allBalls)
                {
                    if (body.inventory.GetItemCount(ball) > 0)
                    {
                        got = true;
                        missing.Remove(ball);
                    }
                }
                // Holding any orb adds the holder to the master object, at most once.
                if (got && body.masterObject)
                {
                    if (!body.masterObject.GetComponent<BulmaDragonBallHolder>())
                    {
                        body.masterObject.AddComponent<BulmaDragonBallHolder>();
                    }
                }
                // Every orb type being present sets the flag, and the holder consumes the orbs
                // after 2 seconds. The lookup goes through the inventory's GameObject, which is
                // the master object the holder was added to above.
                if (missing.Count == 0)
                {
                    if (body.inventory)
                    {
                        body.inventory.GetComponent<BulmaDragonBallHolder>().activateBalls = true;
                    }
                }
            }
        }

        /// <summary>
        /// Every holder on the victim rolls separately, so each attacker gets one roll.
        /// </summary>
        private static void GlobalEventManager_onCharacterDeathGlobal(DamageReport damageReport)
        {
            if (NetworkServer.active && damageReport.victim)
            {
                var holders = damageReport.victim.GetComponents<BulmaDamageHolder>();
                if (holders != null && holders.Length > 0)
                {
                    foreach (var holder in holders)
                    {
                        var attacker = holder.attacker ? holder.attacker.GetComponent<CharacterBody>() : null;
                        // Only holders whose attacker object still exists with a body and
                        // inventory roll, and an attacker that already has every orb type gets
                        // nothing.
                        if (attacker && attacker.inventory)
                        {
                            List<ItemDef> allBalls = new List<ItemDef>();
                            allBalls.AddRange(Prefabs.dragonballs);
                            List<ItemDef> missing = new List<ItemDef>();
                            missing.AddRange(allBalls);
                            foreach (var ball in allBalls)
                            {
                                if (attacker.inventory.GetItemCount(ball) > 0)
                                {
                                    missing.Remove(ball);
                                }
                            }
                            // With a setting of 25, rolls 0 to 24 drop, so each holder has a 25
                            // percent chance. The drop spawns at the victim's core position.
                            if (missing.Count > 0)
                            {
                                // RangeInt gives 0 to 99, so a value of 0 never drops and 100 or
                                // more always drops. The drop is one missing type, launched upward
                                // at speed 20.
                                if (RoR2Application.rng.RangeInt(0, 100) < MainPlugin.dragonballPercentage.Value)
                                    PickupDropletController.CreatePickupDroplet(PickupCatalog.FindPickupIndex(missing.Count == 1 ? missing[0].itemIndex : missing[RoR2Application.rng.RangeInt(0, missing.Count)].itemIndex), damageReport.victimBody.corePosition, Vector3.up * 20);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Tags the victim and applies car absorption before orig runs for every hit.
        /// </summary>
        private static void HealthComponent_TakeDamage(On.RoR2.HealthComponent.orig_TakeDamage orig, HealthComponent self, DamageInfo damageInfo)
        {
            var attacker = damageInfo.attacker;
            if (attacker)
            {
                if (attacker.GetComponent<BulmaBehaviour>())
                {
                    // One holder for each attacker, however often it hits.
                    if (!self.gameObject.GetComponents<BulmaDamageHolder>().Any(holder => holder.attacker == attacker))
                    {
                        var newHolder = self.gameObject.AddComponent<BulmaDamageHolder>();
                        newHolder.attacker = attacker;
                    }
                }
            }

            // Car absorption applies to the victim only when it has BulmaBehaviour and the car
            // buff.
            var behaviour = self.GetComponent<BulmaBehaviour>();
            if (behaviour)
            {
                if (self.body)
                {
                    if (self.body.HasBuff(Prefabs.car))
                    {
                        GameObject effect = Prefabs.carImpactSmall;
                        // Damage at or above the remaining car health breaks the car. For example,
                        // 30 damage against 20 car health passes 10 on to orig, sets car health to
                        // 0, removes the buff and plays the large impact and ground effects.
                        // Smaller hits only lower car health and reach orig marked as rejected.
                        if (damageInfo.damage >= behaviour.networkedCarHealth)
                        {
                            damageInfo.damage -= behaviour.networkedCarHealth;
                            behaviour.NetworknetworkedCarHealth = 0;
                            self.body.RemoveBuff(Prefabs.car);

                            effect = Prefabs.Load<GameObject>("RoR2/Base/Toolbot/ImpactToolbotDashLarge.prefab");
                            EffectManager.SimpleEffect(Prefabs.Load<GameObject>("RoR2/Base/Toolbot/RoboCratePodGroundImpact.prefab"), self.transform.position, Quaternion.identity, true);
                        }
                        else
                        {
                            behaviour.NetworknetworkedCarHealth = behaviour.networkedCarHealth - damageInfo.damage;
                            damageInfo.rejected = true;
                        }
                        EffectManager.SimpleEffect(effect, damageInfo.position, Quaternion.identity, true);
                    }
                }
            }
            orig(self, damageInfo);
        }

        /// <summary>
        /// Each wish item stack adds 0.1 to its stat multiplier, so one wish of 5 stacks gives +50
        /// percent. Crit adds 2 per stack, so 5 stacks give +10. The car buff adds 2 to the move
        /// speed multiplier.
        /// </summary>
        private static void RecalculateStatsAPI_GetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            if (sender.inventory)
            {
                int dmgStacks = sender.inventory.GetItemCount(Prefabs.boostDamage);
                if (dmgStacks > 0)
                {
                    args.damageMultAdd += 0.1f * dmgStacks;
                }
                int attackSpeed = sender.inventory.GetItemCount(Prefabs.boostAtkSpeed);
                if (attackSpeed > 0)
                {
                    args.attackSpeedMultAdd += 0.1f * attackSpeed;
                }
                int hp = sender.inventory.GetItemCount(Prefabs.boostHP);
                if (hp > 0)
                {
                    args.healthMultAdd += 0.1f * hp;
                }
                int regen = sender.inventory.GetItemCount(Prefabs.boostRegen);
                if (regen > 0)
                {
                    args.regenMultAdd += 0.1f * regen;
                }
                int speed = sender.inventory.GetItemCount(Prefabs.boostSpeed);
                if (speed > 0)
                {
                    args.moveSpeedMultAdd += 0.1f * speed;
                }
                int crit = sender.inventory.GetItemCount(Prefabs.boostCrit);
                if (crit > 0)
                {
                    args.critAdd += 2 * crit;
                }
            }
            if (sender.HasBuff(Prefabs.car))
            {
                args.moveSpeedMultAdd += 2;
            }
        }
    }
}
