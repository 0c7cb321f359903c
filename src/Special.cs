/*
 * Puts the character into a rocket-launcher stance. It replaces the primary skill with
 * primaryOverride, shows the rpg and rocket models while hiding the smg, blocks other actions
 * through behaviour.canExecute, and overrides the crosshair. FixedUpdate keeps the body facing the
 * aim and ends the state when the overridden primary runs out of stock or the special key is
 * pressed again. OnExit reverses each of these steps, so any change added to OnEnter needs its
 * undo there.
 */
using UnityEngine;
using RoR2;
using R2API;
using EntityStates;
using RoR2.UI;

namespace Bulma
{
    internal class Special : BulmaBaseState
    {
        /// <summary>
        /// Must be set before this state runs. SetSkillOverride and UnsetSkillOverride get the same
        /// skill, source and priority so that they pair up.
        /// </summary>
        public static RoR2.Skills.SkillDef primaryOverride;

        /// <summary>
        /// Kept so OnExit can dispose it and release the crosshair override.
        /// </summary>
        CrosshairUtils.OverrideRequest crosshairOverrideRequest;

        public override void OnEnter()
        {
            base.OnEnter();

            behaviour.canExecute = false;
            StartAimMode(1f);

            skillLocator.primary.SetSkillOverride(this, primaryOverride, GenericSkill.SkillOverridePriority.Contextual);

            animator.SetBool("rpg", true);

            string[] identifiers = new string[]
            {
                "rpg",
                "rpgOutline",
                "rocket",
                "rocketOutline",
            };
            foreach (string s in identifiers)
            {
                childLocator.FindChild(s).gameObject.SetActive(true);
            }

            identifiers = new string[]
            {
                "smg",
                "smgOutline",
            };
            foreach (string s in identifiers)
            {
                childLocator.FindChild(s).gameObject.SetActive(false);
            }

            crosshairOverrideRequest = CrosshairUtils.RequestOverrideForBody(characterBody, Prefabs.rpgCrosshair, CrosshairUtils.OverridePriority.Skill);
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (characterDirection)
            {
                //get current aim direction of player as a Vector2
                Vector2 aimDir = Util.Vector3XZToVector2XY(GetAimRay().direction);

                if (aimDir != Vector2.zero)
                {
                    //normalise vector to not rotate faster diagonally
                    aimDir.Normalize();

                    //convert vector to vector3
                    Vector3 dir = new Vector3(aimDir.x, 0f, aimDir.y).normalized;

                    //rotate player towards aim
                    characterDirection.moveVector = dir;
                }
            }

            
            // Renewed every tick with a one-second window, so aim mode lasts as long as the
            // stance.
            StartAimMode(1f, true);
            if (isAuthority)
            {
                // Stock 0 ends the stance after the last rocket. The 0.4 s wait keeps the key
                // press that opened the stance from closing it at once while still held.
                if (skillLocator.primary.stock == 0 || (fixedAge >= 0.4f && inputBank.skill4.down))
                {
                    outer.SetNextStateToMain();
                }
            }
        }

        public override void OnExit()
        {
            EffectManager.SpawnEffect(Prefabs.capsuleExplosionEffect, new EffectData
            {
                origin = FindModelChild("handmuzzle.l").position,
                scale = 0.2f,
            }, false);

            behaviour.canExecute = true;

            crosshairOverrideRequest?.Dispose();

            animator.SetBool("rpg", false);

            string[] identifiers = new string[]
            {
                "smg",
                "smgOutline",
            };
            foreach (string s in identifiers)
            {
                childLocator.FindChild(s).gameObject.SetActive(true);
            }
                
            identifiers = new string[]
            {
                "rpg",
                "rpgOutline",
                "rocket",
                "rocketOutline",
            };
            foreach (string s in identifiers)
            {
                childLocator.FindChild(s).gameObject.SetActive(false);
            }

            skillLocator.primary.UnsetSkillOverride(this, primaryOverride, GenericSkill.SkillOverridePriority.Contextual);

            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
