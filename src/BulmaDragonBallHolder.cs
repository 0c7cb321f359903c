/*
 * Lives on a character master and runs a two-second wish whenever activateBalls is set. It shows
 * the summon effect once; after 2 seconds it removes one of each orb item, grants five stacks of a
 * stat item, and shows an effect naming that stat. The flag is set from outside once the inventory
 * holds every orb type, and the stat bonuses are computed elsewhere from the stack counts. The
 * timer, the flag and the effect guard reset together, so a later activation runs the same
 * sequence again.
 */
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Bulma
{
    class BulmaDragonBallHolder : MonoBehaviour
    {
        private float stopwatch = 0f;
        public bool activateBalls = false;
        private Inventory inventory;
        private CharacterMaster master;
        private bool effectSpawned = false;
        /// <summary>
        /// Caches the inventory and master from the same object; FixedUpdate uses inventory without
        /// a null check.
        /// </summary>
        private void Start()
        {
            inventory = GetComponent<Inventory>();
            master = GetComponent<CharacterMaster>();
        }
        private void FixedUpdate()
        {
            if (activateBalls)
            {
                // effectSpawned limits the summon effect to the first tick of each activation.
                if (!effectSpawned)
                {
                    effectSpawned = true;
                    if (master)
                    {
                        var body = master.GetBody();
                        if (body)
                        {
                            // Bodies with BulmaBehaviour get the effect attached at their muzzle
                            // named base; other bodies get it spawned at their core position, tied
                            // to their main hurt box.
                            if (body.GetComponent<BulmaBehaviour>())
                            {
                                EffectManager.SimpleMuzzleFlash(Prefabs.shenlongEffect, body.gameObject, "base", true);
                            }
                            else
                            {
                                var effectData = new EffectData
                                {
                                    origin = body.corePosition
                                };
                                effectData.SetHurtBoxReference(body.mainHurtBox);
                                EffectManager.SpawnEffect(Prefabs.shenlongEffect, effectData, true);
                            }
                        }
                    }
                }
                stopwatch += Time.fixedDeltaTime;
                // The flag is cleared at the same time the wish is applied, so the wish runs once
                // per activation.
                if (stopwatch >= 2)
                {
                    //Reset everything
                    stopwatch = 0;
                    activateBalls = false;
                    effectSpawned = false;
                    //Consume the dragon balls
                    foreach (var ball in Prefabs.dragonballs)
                    {
                        // Removes a single item of each orb type held, so extra copies of an orb
                        // stay in the inventory.
                        if (inventory.GetItemCount(ball) > 0)
                        {
                            inventory.RemoveItem(ball);
                        }
                    }
                    //Wish
                    ItemDef buff = null;
                    // Stats are filled in a fixed order: the first one with fewer than 5 stacks
                    // gets 5 more. For example, damage at 5 and attack speed at 3 picks attack
                    // speed, which ends at 8. Once all six have 5 or more, one is picked uniformly
                    // at random.
                    if (inventory.GetItemCount(Prefabs.boostDamage) < 5)
                    {
                        buff = Prefabs.boostDamage;
                    }
                    else if (inventory.GetItemCount(Prefabs.boostAtkSpeed) < 5)
                    {
                        buff = Prefabs.boostAtkSpeed;
                    }
                    else if (inventory.GetItemCount(Prefabs.boostHP) < 5)
                    {
                        buff = Prefabs.boostHP;
                    }
                    else if (inventory.GetItemCount(Prefabs.boostSpeed) < 5)
                    {
                        buff = Prefabs.boostSpeed;
                    }
                    else if (inventory.GetItemCount(Prefabs.boostRegen) < 5)
                    {
                        buff = Prefabs.boostRegen;
                    }
                    else if (inventory.GetItemCount(Prefabs.boostCrit) < 5)
                    {
                        buff = Prefabs.boostCrit;
                    }
                    else
                    {
                        List<ItemDef> buffs = new List<ItemDef>()
                        {
                            Prefabs.boostDamage, Prefabs.boostAtkSpeed, Prefabs.boostHP, Prefabs.boostSpeed, Prefabs.boostRegen,
                            Prefabs.boostCrit
                        };
                        buff = buffs[RoR2Application.rng.RangeInt(0, buffs.Count)];
                    }
                    inventory.GiveItem(buff, 5);
                    string text = "";
                    // Maps the chosen item to its label by reference equality with each Prefabs
                    // item.
                    switch (buff)
                    {
                        case ItemDef _ when buff == Prefabs.boostDamage:
                            text = "Damage";
                            break;
                        case ItemDef _ when buff == Prefabs.boostAtkSpeed:
                            text = "AttackSpeed";
                            break;
                        case ItemDef _ when buff == Prefabs.boostHP:
                            text = "HP";
                            break;
                        case ItemDef _ when buff == Prefabs.boostSpeed:
                            text = "MovementSpeed";
                            break;
                        case ItemDef _ when buff == Prefabs.boostRegen:
                            text = "Regen";
                            break;
                        case ItemDef _ when buff == Prefabs.boostCrit:
                            text = "Crit";
                            break;
                    }
                    // Writes the label into the shared effect prefab before spawning, so effects
                    // spawned from it show the text; the prefab keeps the last label.
                    Prefabs.statUpEffect.GetComponentInChildren<TextMeshPro>().text = text + " Up!";
                    if (master)
                    {
                        var body = master.GetBody();
                        if (body)
                        {
                            // Uses the same placement rule as the summon effect, but attaches at
                            // the center child.
                            if (body.GetComponent<BulmaBehaviour>())
                            {
                                EffectManager.SimpleMuzzleFlash(Prefabs.statUpEffect, body.gameObject, "center", true);
                            }
                            else
                            {
                                var effectData = new EffectData
                                {
                                    origin = body.corePosition
                                };
                                effectData.SetHurtBoxReference(body.mainHurtBox);
                                EffectManager.SpawnEffect(Prefabs.statUpEffect, effectData, true);
                            }
                        }
                    }
                }
            }
        }
    }
}
