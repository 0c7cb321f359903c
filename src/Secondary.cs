/*
 * Runs a short laser attack. On entry it swaps the held smg for the blaster, spawns charge and
 * beam effects at the laser muzzle and starts a looping sound. Each physics tick it then turns the
 * body toward the aim and fires a hitscan bullet every fireFrequency seconds until duration ends.
 * Update only moves the visual beam end; damage comes from Fire and from one stronger final shot
 * in OnExit. OnExit undoes each change OnEnter made (weapon visibility, behaviour.canExecute, the
 * spawned effects and the sound started under ID), so the two must stay paired.
 */
using UnityEngine;
using RoR2;
using R2API;
using EntityStates;
using RoR2.Projectile;

namespace Bulma
{
    internal class Secondary : BulmaBaseState
    {
        /// <summary>
        /// Both are derived in OnEnter by dividing the base values by attackSpeedStat; at attack
        /// speed 2 the state lasts 0.4 s and fires every 0.125 s.
        /// </summary>
        private float duration;
        private float fireFrequency;

        private float baseDuration = 0.8f;
        private float baseFireFrequency = 0.25f;
        /// <summary>
        /// Seconds since the last shot. FixedUpdate advances it and resets it to zero when a shot
        /// fires, rather than reducing it, so time past the interval is dropped.
        /// </summary>
        private float stopwatch = 0;
        private float damageCoefficient = 6.5f;

        private Transform laserMuzzle;

        private GameObject chargeEffect;
        private GameObject laserEffect;
        private Transform laserEffectEnd;

        /// <summary>
        /// Playing ID of the charge sound posted in OnEnter, kept so OnExit can stop that one
        /// instance.
        /// </summary>
        uint ID;

        public override void OnEnter()
        {
            base.OnEnter();

            duration = baseDuration / attackSpeedStat;

            StartAimMode(duration, true);

            // Cleared here and set back in OnExit; the two must stay paired.
            behaviour.canExecute = false;

            childLocator.FindChild("smg").gameObject.SetActive(false);
            childLocator.FindChild("smgOutline").gameObject.SetActive(false);

            childLocator.FindChild("blaster").gameObject.SetActive(true);
            childLocator.FindChild("blasterOutline").gameObject.SetActive(true);

            // At attack speed 1 this gives duration 0.8 s and shots at about 0.25, 0.5 and 0.75 s,
            // so three ticks fire before the state ends, plus the final shot in OnExit.
            fireFrequency = baseFireFrequency / attackSpeedStat;

            PlayAnimation("Gesture, Override", "FireSMG", "M1", duration + (0.2f / attackSpeedStat));
            // The full-body layer gets the clip only while standing still; while moving, only the
            // gesture layer plays it.
            if (!(GetModelAnimator().GetBool("isMoving")))
            {
                PlayAnimation("FullBody, Override", "FireSMG", "M1", duration + (0.2f / attackSpeedStat));
            }

            laserMuzzle = childLocator.FindChild("laserMuzzle");
            // Both effects are parented to the muzzle so they follow it. Without the muzzle no
            // effects are made, and Update finds laserEffectEnd null and skips it.
            if (laserMuzzle)
            {
                chargeEffect = Object.Instantiate(Prefabs.rayChargeEffect, laserMuzzle.position, laserMuzzle.rotation, laserMuzzle);
                ScaleParticleSystemDuration chargeScaler = chargeEffect.GetComponent<ScaleParticleSystemDuration>();
                if (chargeScaler)
                {
                    // Fixed at 0.5 s and not scaled by attack speed, unlike duration.
                    chargeScaler.newDuration = 0.5f;
                }

                laserEffect = Object.Instantiate(Prefabs.rayEffect, laserMuzzle.position, laserMuzzle.rotation, laserMuzzle);
                laserEffectEnd = laserEffect.GetComponent<ChildLocator>().FindChild("LaserEnd");
                // Starts the beam end at the muzzle, so the beam has zero length until the first
                // Update places it.
                laserEffectEnd.localPosition = Vector3.zero;
            }

            ID = AkSoundEngine.PostEvent(Sounds.Play_Bulma_Laser_In, gameObject);
            AkSoundEngine.PostEvent(Sounds.Play_Bulma_Skill, gameObject);
        }

        public override void Update()
        {
            base.Update();
            Ray aimRay = GetAimRay();
            float laserMaxDistance = 18f;
            float speedOverride = 0f;
            RaycastHit raycastHit;
            // Tests only world geometry, up to 18 units plus the camera's speedOverride, so
            // enemies do not cut the visual beam short. On a miss the end sits 18 units along the
            // unmodified aim ray.
            if (Physics.Raycast(CameraRigController.ModifyAimRayIfApplicable(aimRay, base.gameObject, out speedOverride), out raycastHit, laserMaxDistance + speedOverride, LayerIndex.world.mask))
            {
                if (laserEffectEnd)
                {
                    laserEffectEnd.position = raycastHit.point;
                }
            }
            else if (laserEffectEnd)
            {
                laserEffectEnd.position = aimRay.GetPoint(laserMaxDistance);
            }
        }

        void Fire()
        {
            float recoilAmplitude = 0.8f;

            // Recoil is applied on every instance, while the bullet below is made only by the
            // instance with authority over this body.
            AddRecoil(-1f * recoilAmplitude, -1.5f * recoilAmplitude, -0.25f * recoilAmplitude, 0.25f * recoilAmplitude);

            Ray aimRay = GetAimRay();

            if (base.isAuthority)
            {
                new BulletAttack
                {
                    // Each tick deals damageStat × 6.5. procCoefficient is set to the tick
                    // interval, so at attack speed 1 it is 0.25, and it shrinks as attack speed
                    // rises.
                    maxDistance = 1000,
                    stopperMask = LayerIndex.world.mask,
                    owner = base.gameObject,
                    weapon = base.gameObject,
                    origin = aimRay.origin,
                    aimVector = aimRay.direction,
                    minSpread = 0f,
                    maxSpread = 0.4f,
                    bulletCount = 1,
                    damage = damageStat * damageCoefficient,
                    force = 155f,
                    tracerEffectPrefab = Prefabs.Load<GameObject>("RoR2/Base/Golem/TracerGolem.prefab"),
                    muzzleName = "laserMuzzle",
                    hitEffectPrefab = Prefabs.Load<GameObject>("RoR2/Base/Golem/MuzzleflashGolem.prefab"),
                    isCrit = base.RollCrit(),
                    radius = 0.4f,
                    procCoefficient = fireFrequency,
                    smartCollision = true,
                    damageType = DamageType.IgniteOnHit
                }.Fire();
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (characterDirection)
            {
                //get current aim direction of player as a Vector2
                Vector2 aimDir = Util.Vector3XZToVector2XY(GetAimRay().direction);

                // An aim straight up or down has no horizontal part, so the facing is left
                // unchanged.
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

            // Cleared every tick, so the body cannot sprint while firing.
            characterBody.isSprinting = false;

            stopwatch += Time.fixedDeltaTime;
            if (stopwatch >= fireFrequency)
            {
                stopwatch = 0f;

                PlayAnimation("Laser", "Fire", "M1", fireFrequency * 2f);

                Fire();
            }

            // Exit is checked after the shot on the same tick, so a shot that falls due on the
            // last tick still fires.
            if (fixedAge >= duration && isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            EffectManager.SpawnEffect(Prefabs.capsuleExplosionEffect, new EffectData
            {
                origin = FindModelChild("handmuzzle.l").position,
                scale = 0.2f,
            }, false);
            EffectManager.SimpleMuzzleFlash(Prefabs.Load<GameObject>("RoR2/Base/Golem/MuzzleflashGolem.prefab"), base.gameObject, "laserMuzzle", false);

            // The final shot deals the same damage as a tick but with ten times the force, full
            // proc coefficient, a larger recoil and spread bloom. Only the authority fires it,
            // while the effects above play on every instance.
            if (isAuthority)
            {
                float recoilAmplitude = 3f;

                AddRecoil(-1f * recoilAmplitude, -1.5f * recoilAmplitude, -0.25f * recoilAmplitude, 0.25f * recoilAmplitude);

                characterBody.AddSpreadBloom(4f);

                Ray aimRay = GetAimRay();

                new BulletAttack
                {
                    maxDistance = 1000,
                    stopperMask = LayerIndex.world.mask,
                    owner = gameObject,
                    weapon = gameObject,
                    origin = aimRay.origin,
                    aimVector = aimRay.direction,
                    minSpread = 0f,
                    maxSpread = 0.4f,
                    bulletCount = 1,
                    damage = damageStat * damageCoefficient,
                    force = 1550,
                    tracerEffectPrefab = Prefabs.laserTracer,
                    muzzleName = "laserMuzzle",
                    hitEffectPrefab = Prefabs.Load<GameObject>("RoR2/Base/Golem/ExplosionGolem.prefab"),
                    isCrit = base.RollCrit(),
                    radius = 0.17f,
                    procCoefficient = 1f,
                    smartCollision = true,
                    damageType = DamageType.IgniteOnHit
                }.Fire();
            }

            // Stops the charge sound by the ID saved in OnEnter, then posts the firing sound.
            AkSoundEngine.StopPlayingID(ID);
            AkSoundEngine.PostEvent(Sounds.Play_Bulma_Laser_Fire, gameObject);

            childLocator.FindChild("smg").gameObject.SetActive(true);
            childLocator.FindChild("smgOutline").gameObject.SetActive(true);

            childLocator.FindChild("blaster").gameObject.SetActive(false);
            childLocator.FindChild("blasterOutline").gameObject.SetActive(false);

            behaviour.canExecute = true;

            // The effects are missing when no muzzle was found in OnEnter, hence these checks.
            if (chargeEffect)
            {
                Destroy(chargeEffect);
            }

            if (laserEffect)
            {
                Destroy(laserEffect);
            }

            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
