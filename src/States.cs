/*
 * Defines the survivor's entity states: three primaries (a rapid bullet shot, a rocket, a looping
 * horn), a capsule throw that hands off to the utility or secondary state, a custom main state for
 * jumping and driving, and a death state. The timed attack states fire only on the authority, then
 * return to the main state once fixedAge passes their duration, which shrinks as attack speed
 * rises. The states share a BulmaBehaviour on the body: its canExecute flag is cleared during a
 * throw, and its driving flag and downVelocity steer the main state's jump handling. The static
 * effects and the projectile in Prefabs must already be built before any of these states run.
 */
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.UI;
using EntityStates.Commando;
using EntityStates.Croco;
using Image = UnityEngine.UI.Image;
using Light = UnityEngine.Light;

namespace Bulma
{
    /// <summary>
    /// Caches the model's animator, the ChildLocator on that same object, and the body's
    /// BulmaBehaviour. Subclasses read these fields, so they must call base.OnEnter first. A model
    /// without an animator would throw at the GetComponent call.
    /// </summary>
    internal class BulmaBaseState : BaseSkillState
    {
        public Animator animator;
        public ChildLocator childLocator;
        public BulmaBehaviour behaviour;
        public override void OnEnter()
        {
            base.OnEnter();
            animator = GetModelAnimator();
            childLocator = animator.GetComponent<ChildLocator>();
            behaviour = GetComponent<BulmaBehaviour>();
        }
    }

    // non-aerial movement
    // primary and utility
    #region ground states
    internal class Primary : BulmaBaseState
    {
        /// <summary>
        /// At attack speed 1 a shot lasts 0.085 s, and at 2 it lasts 0.0425 s. The animations run
        /// 0.2 / attackSpeed longer, which is 0.285 s at speed 1.
        /// </summary>
        float baseDuration = 0.085f;
        float damageCoefficient = 0.3f;
        float duration;

        public override void OnEnter()
        {
            base.OnEnter();
            StartAimMode(2, true);
            duration = baseDuration / attackSpeedStat;

            PlayAnimation("Gesture, Override", "FireSMG", "M1", duration + 0.2f / attackSpeedStat);
            // The full-body layer plays only when standing still, so leg movement stays free while
            // running.
            if (!GetModelAnimator().GetBool("isMoving"))
            {
                PlayAnimation("FullBody, Override", "FireSMG", "M1", duration + 0.2f / attackSpeedStat);
            }
            EffectManager.SimpleMuzzleFlash(Prefabs.Load<GameObject>("RoR2/Base/Common/VFX/Muzzleflash1.prefab"), gameObject, "smgMuzzle", false);
            float recoilAmplitude = 1.2f;
            AddRecoil(-1f * recoilAmplitude, -1.5f * recoilAmplitude, -0.25f * recoilAmplitude, 0.25f * recoilAmplitude);
            characterBody.AddSpreadBloom(2);

            AkSoundEngine.PostEvent(Sounds.Play_Bulma_SMG_Fire, gameObject);

            // Only the authority fires the bullet. Animation, flash, recoil and sound above run on
            // every instance.
            if (isAuthority)
            {
                Ray aimRay = base.GetAimRay();
                float bloom = 0.0425f;
                new BulletAttack {
                    bulletCount = 1,
                    aimVector = aimRay.direction,
                    origin = aimRay.origin,
                    damage = this.damageStat * damageCoefficient,
                    damageColorIndex = DamageColorIndex.Default,
                    damageType = DamageType.Generic,
                    falloffModel = BulletAttack.FalloffModel.DefaultBullet,
                    maxDistance = 250,
                    force = 20,
                    hitMask = LayerIndex.CommonMasks.bullet,
                    minSpread = -bloom,
                    maxSpread = bloom,
                    isCrit = RollCrit(),
                    owner = gameObject,
                    muzzleName = "smgMuzzle",
                    procChainMask = new(),
                    procCoefficient = 0.25f,
                    radius = 0.08f,
                    sniper = false,
                    smartCollision = false,
                    stopperMask = LayerIndex.CommonMasks.bullet,
                    weapon = null,
                    tracerEffectPrefab = Prefabs.Load<GameObject>("RoR2/Base/Commando/TracerCommandoDefault.prefab"),
                    spreadPitchScale = 1,
                    spreadYawScale = 1,
                    hitEffectPrefab = Prefabs.Load<GameObject>("RoR2/Base/Common/VFX/OmniImpactVFX.prefab")
                }.Fire();
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Faces the aim direction flattened onto the ground plane. Aiming straight up or down
            // gives a zero vector, which is skipped instead of normalized.
            if (characterDirection)
            {
                Vector2 aimDir = Util.Vector3XZToVector2XY(base.GetAimRay().direction);
                if (aimDir != Vector2.zero)
                {
                    aimDir.Normalize();
                    Vector3 newMoveVector = new Vector3(aimDir.x, 0f, aimDir.y).normalized;
                    characterDirection.moveVector = newMoveVector;
                }
            }
            characterBody.isSprinting = false;
            // Resetting the stopwatch every tick keeps the primary's stock recharge timer from
            // advancing while this state is active.
            base.skillLocator.primary.rechargeStopwatch = 0;
            if (fixedAge >= duration && isAuthority) outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }

    internal class PrimaryRPG : BulmaBaseState
    {
        /// <summary>
        /// At attack speed 1 the state lasts 0.45 s. The rocket deals 8 times the damage stat and
        /// is sent at speed 125.
        /// </summary>
        float baseDuration = 0.45f;
        float damageCoefficient = 8;
        float duration;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / attackSpeedStat;

            // shoot back when firing
            characterMotor.velocity = Vector3.zero;
            characterMotor.velocity += (isGrounded ? -characterDirection.forward : -GetAimRay().direction) * 40;

            float recoilAmplitude = 8f;
            AddRecoil(-1f * recoilAmplitude, -1.5f * recoilAmplitude, -0.25f * recoilAmplitude, 0.25f * recoilAmplitude);
            characterBody.AddSpreadBloom(12);

            PlayAnimation("RPG", "FireRMG", "M1", duration);
            var animator = GetModelAnimator();
            if (!animator.GetBool("isMoving"))
            {
                PlayAnimation("FullBody, Override", "FireRMG", "M1", duration);
            }

            var rocket = childLocator.FindChild("rocket");
            var rocketOutline = childLocator.FindChild("rocketOutline");
            // The rocket models on the launcher are hidden for the shot. OnExit shows them again
            // only under the condition it checks.
            rocket.gameObject.SetActive(false);
            rocketOutline.gameObject.SetActive(false);

            EffectManager.SimpleMuzzleFlash(EntityStates.GravekeeperBoss.FireHook.muzzleflashEffectPrefab, gameObject, "rpgMuzzle", false);

            
            if (isAuthority)
            {
                Ray aimray = base.GetAimRay();
                characterBody.AddSpreadBloom(2);
                FireProjectileInfo info = new FireProjectileInfo
                {
                    crit = base.RollCrit(),
                    damage = this.damageStat * damageCoefficient,
                    damageTypeOverride = DamageType.Stun1s,
                    damageColorIndex = DamageColorIndex.Default,
                    force = 5000,
                    owner = gameObject,
                    position = aimray.origin,
                    procChainMask = new(),
                    projectilePrefab = Prefabs.rpgProjectile,
                    rotation = Quaternion.LookRotation(aimray.direction),
                    useSpeedOverride = true,
                    speedOverride = 125,
                    useFuseOverride = false,
                    target = null
                };
                ProjectileManager.instance.FireProjectile(info);
            }
            AkSoundEngine.PostEvent(Sounds.Play_Bulma_RPG_Fire, gameObject);
            // RangeInt leaves out its upper bound, so rolls run 0 to 99 and the line plays on 41
            // of the 100 values.
            if (RoR2Application.rng.RangeInt(0, 100) <= 40)
            {
                AkSoundEngine.PostEvent(Sounds.Play_Bulma_ATK, gameObject);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (characterDirection)
            {
                Vector2 aimDir = Util.Vector3XZToVector2XY(base.GetAimRay().direction);
                if (aimDir != Vector2.zero)
                {
                    aimDir.Normalize();
                    Vector3 newMoveVector = new Vector3(aimDir.x, 0f, aimDir.y).normalized;
                    characterDirection.moveVector = newMoveVector;
                }
            }
            if (fixedAge >= duration && isAuthority) outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            // The rocket models come back, with a smoke ring, only while the primary slot still
            // carries a contextual-priority override. Otherwise they stay hidden.
            if (skillLocator.primary.HasSkillOverrideOfPriority(GenericSkill.SkillOverridePriority.Contextual))
            {
                childLocator.FindChild("rocket").gameObject.SetActive(true);
                var outline = childLocator.FindChild("rocketOutline");
                outline.gameObject.SetActive(true);
                EffectManager.SimpleMuzzleFlash(Prefabs.Load<GameObject>("RoR2/Base/Common/VFX/MuzzleflashSmokeRing.prefab"), gameObject, "rpgMuzzle", false);
            }
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }

    internal class PrimaryHonk : BaseSkillState
    {
        /// <summary>
        /// Playing ID of the horn loop, kept so OnExit stops exactly that instance.
        /// </summary>
        uint ID;
        public override void OnEnter()
        {
            base.OnEnter();
            ID = AkSoundEngine.PostEvent(Sounds.Play_Bulma_Horn_Loop, gameObject);
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Ends as soon as the authority sees the primary button released, so the horn sounds
            // for as long as it is held.
            if (isAuthority && !inputBank.skill1.down)
            {
                outer.SetNextStateToMain();
            }
        }
        public override void OnExit()
        {
            AkSoundEngine.StopPlayingID(ID);
            base.OnExit();
        }
		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.PrioritySkill;
		}
	}
    #endregion

    #region utility states
    internal class CapsuleThrowState : BulmaBaseState
    {
        /// <summary>
        /// Guards the effect spawn below, so it happens once even though FixedUpdate keeps running
        /// past throwDelay.
        /// </summary>
        private bool thrown = false;
        private float throwDelay = 0.25f;
        private float duration = 0.3f;
        /// <summary>
        /// Scale handed to the applyScale-enabled capsule explosion. Subclasses override it
        /// together with State().
        /// </summary>
        public virtual float effectScale => 0.5f;
        public override void OnEnter()
        {
            base.OnEnter();
            PlayAnimation("LeftArm, Override", "Throw", "Utility", throwDelay);
            AkSoundEngine.PostEvent(Sounds.Play_Bulma_Capsule_Throw, gameObject);
            // Cleared for the length of the throw and set back in OnExit, so it is restored even
            // if the state is interrupted.
            behaviour.canExecute = false;

            if (RoR2Application.rng.RangeInt(0, 100) <= 40)
            {
                AkSoundEngine.PostEvent(Sounds.Play_Bulma_Skill, gameObject);
            }
        }
        /// <summary>
        /// The state the authority moves to after duration: Utility here, and Secondary in
        /// SecondaryCast.
        /// </summary>
        public virtual EntityState State() => new Utility();
        
        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // At 0.25 s the capsule effect appears at the left hand. The state switch follows at
            // 0.3 s.
            if (fixedAge >= throwDelay && !thrown)
            {
                thrown = true;
                var effect = new EffectData
                {
                    origin = FindModelChild("handmuzzle.l").position,
                    scale = effectScale
                };
                EffectManager.SpawnEffect(Prefabs.capsuleExplosionEffect, effect, false);
            }

            if (fixedAge >= duration && isAuthority) outer.SetNextState(State());
        }
        public override void OnExit()
        {
            behaviour.canExecute = true;
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Vehicle priority means only interrupts of at least that priority can cut the throw
            // short.
            return InterruptPriority.Vehicle;
        }
    }
    /// <summary>
    /// Same throw timing and hand-off, with a 0.2-scale effect and Secondary as the follow-up
    /// state.
    /// </summary>
    internal class SecondaryCast : CapsuleThrowState
    {
        public override float effectScale => 0.2f;
        public override EntityState State() => new Secondary();
    }
    #endregion

    // general movement and stuff
    internal class CharacterMain : GenericCharacterMain
    {
        BulmaBehaviour behaviour;
        public override void OnEnter()
        {
            base.OnEnter();
            behaviour = GetComponent<BulmaBehaviour>();
        }

        public override void ProcessJump()
        {
            // Sprinting is forced on each time ProcessJump runs, whether or not the jump button is
            // held.
            characterBody.isSprinting = true;
            sprintInputReceived = true;
            
            // While driving, the jump is replaced: both engine loops start if not already playing,
            // and downVelocity is added downward. A zero ID means that loop is not playing.
            if (behaviour && behaviour.driving)
            {
                if (engineOn == 0)
                {
                    engineOn = AkSoundEngine.PostEvent(Sounds.Play_Bulma_Engine_Low_Loop, gameObject);
                }
                if (engineOnHigh == 0)
                {
                    engineOnHigh = AkSoundEngine.PostEvent(Sounds.Play_Bulma_Engine_High_Loop, gameObject);
                }
                characterMotor.velocity += Vector3.down * behaviour.downVelocity;
            }
            else
            {
                // Leaving the car stops both loops and zeroes their IDs, so the next drive starts
                // them fresh. Then the normal jump runs.
                if (engineOn != 0)
                {
                    AkSoundEngine.StopPlayingID(engineOn);
                    engineOn = 0;
                }
                if (engineOnHigh != 0)
                {
                    AkSoundEngine.StopPlayingID(engineOnHigh);
                    engineOnHigh = 0;
                }
                base.ProcessJump();
            }
        }

        public override void OnExit()
        {
            // The next main state starts with no loops, so stop the ones still playing.
            if (engineOn != 0) AkSoundEngine.StopPlayingID(engineOn);
            if (engineOnHigh != 0) AkSoundEngine.StopPlayingID(engineOnHigh);
            base.OnExit();
        }

        /// <summary>
        /// Playing IDs of the two engine loops, with 0 meaning stopped. Each new main state starts
        /// with both at 0.
        /// </summary>
        uint engineOn = 0;
        uint engineOnHigh = 0;
    }

    internal class DeathState : EntityStates.Commando.DeathState
    {
        public override void OnEnter()
        {
            // Turning the model off and on runs its components' OnDisable and OnEnable callbacks
            // before the base death logic starts.
            var model = GetModelTransform().gameObject;
            model.SetActive(false);
            model.SetActive(true);
            base.OnEnter();
        }
    }
} 
