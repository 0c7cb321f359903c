/*
 * Turns the character into a car for as long as the state runs. On entry it hides the character
 * model, shows the car child, mutes footsteps and ignores fall damage; on the server it also gives
 * the car buff and car health, and it overrides the primary skill. Each physics tick on the
 * authority, it freezes the utility cooldown, fires a melee overlap attack from the Car hitbox
 * group and checks the exit conditions. Update copies the body animator's movement values onto the
 * car animator. OnExit restores each change and, if the body is airborne, launches it upward.
 */
using UnityEngine;
using UnityEngine.Networking;
using RoR2;
using R2API;
using EntityStates;

namespace Bulma
{
    internal class Utility : BulmaBaseState
    {
        private float damageCoefficient = 2.8f;

        public CameraTargetParams.AimRequest request;

        CharacterModel model;

        Animator carAnimator;

        GameObject car;

        /// <summary>
        /// The original footstep settings, saved in OnEnter before being blanked and written back
        /// in OnExit.
        /// </summary>
        FootstepHandler footstep;
        GameObject footstepPrefab;
        string footstepString;

        public static RoR2.Skills.SkillDef primaryOverride;

        OverlapAttack attack;

        float stopwatch = 0f;

        public override void OnEnter()
        {
            base.OnEnter();

            characterBody.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;

            behaviour.driving = true;

            car = childLocator.FindChild("car").gameObject;
            car.SetActive(true);
            carAnimator = car.GetComponent<Animator>();

            footstep = childLocator.GetComponent<FootstepHandler>();
            footstepPrefab = footstep.footstepDustPrefab;
            footstepString = footstep.baseFootstepString;
            footstep.footstepDustPrefab = null;
            footstep.baseFootstepString = "";

            model = childLocator.GetComponent<CharacterModel>();
            // A counter rather than a flag, so OnExit must decrease it exactly once to show the
            // model again.
            model.invisibilityCount++;

            if (NetworkServer.active)
            {
                characterBody.AddBuff(Prefabs.car);
                // Car health starts at half the body's full health, e.g. 200 for a body with 400
                // full health.
                behaviour.NetworknetworkedCarHealth = healthComponent.fullHealth / 2f;
            }
            skillLocator.primary.SetSkillOverride(this, primaryOverride, GenericSkill.SkillOverridePriority.Contextual);

            attack = InitMeleeOverlap(damageCoefficient, Prefabs.carImpactSmall, GetModelTransform(), "Car");
            attack.forceVector = Vector3.one;
            attack.pushAwayForce = 6200f;

            AkSoundEngine.PostEvent(Sounds.Play_Bulma_Car_Spawn, gameObject);
        }

        public override void Update()
        {
            base.Update();
            carAnimator.SetFloat("walkSpeed", animator.GetFloat("walkSpeed"));
            carAnimator.SetFloat("rightSpeed", animator.GetFloat("rightSpeed"));
            carAnimator.SetFloat("forwardSpeed", animator.GetFloat("forwardSpeed"));
            carAnimator.SetBool("isMoving", animator.GetBool("isMoving"));
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority)
            {
                // Held at zero each tick so the utility cooldown does not advance while driving.
                skillLocator.utility.rechargeStopwatch = 0f;

                stopwatch += Time.fixedDeltaTime;
                // Every 2 s the attack forgets whom it has hit, so an enemy still touching the car
                // is hit again; between resets each target takes one hit.
                if (stopwatch >= 2f)
                {
                    stopwatch = 0f;
                    attack.ResetIgnoredHealthComponents();
                }

                if (attack.Fire())
                {

                }

                // Exits on a second utility press after 0.4 s, or after 1 s once car health is 0
                // or the car buff is gone.
                if ((fixedAge >= 0.4f && inputBank.skill3.down) || (fixedAge >= 1f && (behaviour.networkedCarHealth == 0 || !(characterBody.HasBuff(Prefabs.car)))))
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
                scale = 0.5f,
            }, false);

            request?.Dispose();

            characterBody.bodyFlags &= ~CharacterBody.BodyFlags.IgnoreFallDamage;
            skillLocator.primary.UnsetSkillOverride(this, primaryOverride, GenericSkill.SkillOverridePriority.Contextual);
            if (NetworkServer.active && characterBody.HasBuff(Prefabs.car))
            {
                characterBody.RemoveBuff(Prefabs.car);
            }

            footstep.footstepDustPrefab = footstepPrefab;
            footstep.baseFootstepString = footstepString;

            car.gameObject.SetActive(false);
            model.invisibilityCount--;

            behaviour.driving = false;

            // Leaving in the air replaces the velocity with straight up at 60, dropping any
            // horizontal speed.
            if (!base.isGrounded)
            {
                characterMotor.velocity = Vector3.zero;
                characterMotor.velocity += Vector3.up * 60;
            }

            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
