// Stand-in for the game's attacks, effects, projectiles, pickups and helpers (RoR2,
// RoR2.Projectile, RoR2.UI): bullets, overlap boxes, effect spawning, the crosshair override,
// droplets, the seeded generator and layer masks.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RoR2
{
    [Flags]
    public enum DamageType { Generic = 0, IgniteOnHit = 1 << 7, Stun1s = 1 << 5 }
    public enum DamageColorIndex { Default }
    public enum EffectIndex { Invalid = -1 }

    public struct ProcChainMask { }

    public struct LayerIndex
    {
        public int intVal;
        public LayerMask mask => new LayerMask { value = 1 << intVal };

        public static readonly LayerIndex world = new LayerIndex { intVal = 11 };
        public static readonly LayerIndex ragdoll = new LayerIndex { intVal = 13 };
        public static readonly LayerIndex entityPrecise = new LayerIndex { intVal = 15 };
        public static readonly LayerIndex projectile = new LayerIndex { intVal = 16 };

        public static class CommonMasks
        {
            public static readonly LayerMask bullet = new LayerMask { value = world.mask | entityPrecise.mask };
        }
    }

    public static class Util
    {
        public static Vector2 Vector3XZToVector2XY(Vector3 v) => new Vector2(v.x, v.z);
        public static bool CheckRoll(float percentChance) => RoR2Application.rng.nextNormalizedFloat * 100f < percentChance;
    }

    public class RoR2Application : MonoBehaviour
    {
        public static Xoroshiro128Plus rng = new Xoroshiro128Plus(0UL);
    }

    /// <summary>The xoroshiro128+ generator, seeded through splitmix64.</summary>
    public class Xoroshiro128Plus
    {
        ulong s0, s1;

        public Xoroshiro128Plus(ulong seed)
        {
            s0 = SplitMix(ref seed);
            s1 = SplitMix(ref seed);
        }

        static ulong SplitMix(ref ulong x)
        {
            ulong z = x += 0x9E3779B97F4A7C15UL;
            z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
            z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
            return z ^ (z >> 31);
        }

        public ulong nextUlong
        {
            get
            {
                ulong result = s0 + s1, x = s1 ^ s0;
                s0 = ((s0 << 24) | (s0 >> 40)) ^ x ^ (x << 16);
                s1 = (x << 37) | (x >> 27);
                return result;
            }
        }

        public float nextNormalizedFloat => (nextUlong >> 40) / (float)(1UL << 24);

        /// <summary>From minInclusive up to, not including, maxExclusive.</summary>
        public int RangeInt(int minInclusive, int maxExclusive) => minInclusive + (int)(nextUlong % (ulong)(maxExclusive - minInclusive));
    }

    public static class LegacyResourcesAPI
    {
        public static T Load<T>(string path) where T : Object => (T)Placeholders.Get(path, typeof(T));
    }

    public static class CameraRigController
    {
        /// <summary>
        /// Unlike the game's CameraRigController, which recasts the aim ray from the camera rig
        /// that follows the target, this stub returns the ray it was given and sets no extra
        /// raycast distance.
        /// </summary>
        public static Ray ModifyAimRayIfApplicable(Ray originalAimRay, GameObject target, out float extraRaycastDistance)
        {
            extraRaycastDistance = 0f;
            return originalAimRay;
        }
    }

    public class BulletAttack
    {
        public enum FalloffModel { None, DefaultBullet, Buckshot }

        public GameObject owner, weapon, tracerEffectPrefab, hitEffectPrefab;
        public uint bulletCount = 1;
        public Vector3 origin, aimVector;
        public float damage, force, maxDistance = 200f, minSpread, maxSpread, procCoefficient = 1f, radius, spreadPitchScale = 1f, spreadYawScale = 1f;
        public DamageColorIndex damageColorIndex;
        public DamageType damageType;
        public FalloffModel falloffModel;
        public LayerMask hitMask, stopperMask;
        public bool isCrit, sniper, smartCollision;
        public string muzzleName = "";
        public ProcChainMask procChainMask;

        /// <summary>Each bullet hits the nearest other living body along the aim, and spawns its tracer and hit effect.</summary>
        public void Fire()
        {
            var ray = new Ray(origin, aimVector);
            // The game's BulletAttack spreads each bullet between minSpread and maxSpread and
            // lowers damage by falloffModel over distance. This stub ignores spread, falloff,
            // hitMask and stopperMask, so every bullet follows the bare aim ray.
            for (int i = 0; i < bulletCount; i++)
            {
                CharacterBody target = Targets.FirstAlong(owner, ray, maxDistance, radius, out float distance);
                Vector3 end = ray.GetPoint(target ? distance : maxDistance);
                EffectManager.SpawnEffect(tracerEffectPrefab, new EffectData { origin = end, start = origin }, true);
                if (!target) continue;
                EffectManager.SpawnEffect(hitEffectPrefab, new EffectData { origin = end }, true);
                target.healthComponent.TakeDamage(new DamageInfo
                {
                    attacker = owner, inflictor = weapon, damage = damage, crit = isCrit, position = end,
                    force = force, procCoefficient = procCoefficient, damageType = damageType, damageColorIndex = damageColorIndex
                });
            }
        }
    }

    public class HitBox : MonoBehaviour
    {
        /// <summary>The box is the object's unit cube, scaled and turned with it.</summary>
        internal bool Contains(Vector3 point)
        {
            Vector3 local = transform.InverseTransformPoint(point);
            return Math.Abs(local.x) <= 0.5f && Math.Abs(local.y) <= 0.5f && Math.Abs(local.z) <= 0.5f;
        }
    }

    public class HitBoxGroup : MonoBehaviour
    {
        public string groupName;
        public HitBox[] hitBoxes;
    }

    public class OverlapAttack
    {
        public GameObject attacker, inflictor, hitEffectPrefab;
        public float damage, pushAwayForce, procCoefficient = 1f;
        public Vector3 forceVector;
        public bool isCrit;
        public HitBoxGroup hitBoxGroup;
        public DamageType damageType;
        readonly List<HealthComponent> ignoredHealthComponents = new List<HealthComponent>();

        /// <summary>Hits each living body inside the group's boxes once, until the ignored list is reset.</summary>
        public bool Fire()
        {
            bool hit = false;
            foreach (CharacterBody body in World.FindAll<CharacterBody>())
            {
                HealthComponent health = body.healthComponent;
                if (body.gameObject == attacker || !health || !health.alive || ignoredHealthComponents.Contains(health)) continue;
                if (!hitBoxGroup.hitBoxes.Any(box => box && box.Contains(body.corePosition))) continue;
                ignoredHealthComponents.Add(health);
                EffectManager.SpawnEffect(hitEffectPrefab, new EffectData { origin = body.corePosition }, true);
                health.TakeDamage(new DamageInfo
                {
                    attacker = attacker, inflictor = inflictor, damage = damage, crit = isCrit, position = body.corePosition,
                    procCoefficient = procCoefficient, damageType = damageType
                });
                hit = true;
            }
            return hit;
        }

        public void ResetIgnoredHealthComponents() => ignoredHealthComponents.Clear();
    }

    public class EffectData
    {
        public Vector3 origin, start;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f;
        public HurtBox hurtBoxReference;

        public void SetHurtBoxReference(HurtBox hurtBox) => hurtBoxReference = hurtBox;
    }

    public class EffectComponent : MonoBehaviour
    {
        public EffectIndex effectIndex;
        public bool applyScale, parentToReferencedTransform, positionAtReferencedTransform;
        public string soundName = "";
    }

    public static class EffectManager
    {
        /// <summary>Puts the effect in the world at its origin, scaled when applyScale, and plays its sound.</summary>
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit) =>
            Spawn(effectPrefab, effectData.origin, effectData.rotation, effectData.scale, null, effectData.origin.ToString());

        /// <summary>
        /// The transmit flag is ignored here, as it is in SpawnEffect above. In the game it sends
        /// the effect to networked clients.
        /// </summary>
        public static void SimpleEffect(GameObject effectPrefab, Vector3 position, Quaternion rotation, bool transmit) =>
            Spawn(effectPrefab, position, rotation, 1f, null, position.ToString());

        /// <summary>Spawns the effect at the model child named muzzleName, following it where the effect asks to.</summary>
        public static void SimpleMuzzleFlash(GameObject effectPrefab, GameObject obj, string muzzleName, bool transmit)
        {
            Transform model = obj.GetComponent<ModelLocator>()?.modelTransform;
            Transform muzzle = model ? model.GetComponent<ChildLocator>()?.FindChild(muzzleName) : null;
            if (!muzzle) return;
            bool follow = effectPrefab && effectPrefab.GetComponent<EffectComponent>() is EffectComponent c && c.parentToReferencedTransform;
            Spawn(effectPrefab, muzzle.position, muzzle.rotation, 1f, follow ? muzzle : null, muzzleName);
        }

        static void Spawn(GameObject prefab, Vector3 position, Quaternion rotation, float scale, Transform parent, string where)
        {
            if (!prefab) return;
            GameObject effect = World.Copy(prefab, prefab.name + "(Clone)", false, parent, position, rotation);
            EffectComponent component = effect.GetComponent<EffectComponent>();
            bool scaled = component && component.applyScale;
            if (scaled) effect.transform.localScale = Vector3.one * scale;
            string text = effect.GetComponentInChildren<TMPro.TextMeshPro>()?.text;
            Log.Write($"effect {prefab.name} at {where}{(scaled ? $" scale {scale:0.##}" : "")}{(string.IsNullOrEmpty(text) ? "" : $" \"{text}\"")}");
            if (component && !string.IsNullOrEmpty(component.soundName)) AkSoundEngine.PostEvent(component.soundName, effect);
        }
    }

    public class DestroyOnTimer : MonoBehaviour
    {
        public float duration;
        float age;

        void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= duration) Destroy(gameObject);
        }
    }

    public class VFXAttributes : MonoBehaviour
    {
        public enum VFXPriority { Low, Medium, High, Always }
        public VFXPriority vfxPriority;
    }

    /// <summary>
    /// These three are empty in this stub. In the game, DestroyOnParticleEnd removes its object
    /// once the particles finish, and ShakeEmitter shakes nearby cameras.
    /// </summary>
    public class DestroyOnParticleEnd : MonoBehaviour { }
    public class ShakeEmitter : MonoBehaviour { }
    public class OmniEffect : MonoBehaviour { }

    public class Tracer : MonoBehaviour
    {
        public GameObject beamObject;
    }

    public class ScaleParticleSystemDuration : MonoBehaviour
    {
        public float newDuration;
    }

    public class ObjectScaleCurve : MonoBehaviour
    {
        public bool useOverallCurveOnly;
        public float timeMax;
        public AnimationCurve overallCurve;
    }

    public struct PickupIndex
    {
        public readonly int value;
        public PickupIndex(int value) { this.value = value; }
        public static bool operator ==(PickupIndex a, PickupIndex b) => a.value == b.value;
        public static bool operator !=(PickupIndex a, PickupIndex b) => a.value != b.value;
        public override bool Equals(object o) => o is PickupIndex p && p == this;
        public override int GetHashCode() => value;
    }

    public static class PickupCatalog
    {
        public static PickupIndex FindPickupIndex(ItemIndex itemIndex) => new PickupIndex((int)itemIndex);

        internal static ItemDef GetItemDef(PickupIndex pickupIndex) => Catalog.items[pickupIndex.value];
    }

    public static class PickupDropletController
    {
        /// <summary>The droplet lands at once; with the Command artifact on, the landing goes through its hook.</summary>
        public static void CreatePickupDroplet(PickupIndex pickupIndex, Vector3 position, Vector3 velocity)
        {
            Log.Write($"droplet {PickupCatalog.GetItemDef(pickupIndex).name} at {position}");
            var info = new GenericPickupController.CreatePickupInfo { pickupIndex = pickupIndex, position = position };
            bool shouldSpawn = true;
            if (Game.commandArtifact) On.RoR2.Artifacts.CommandArtifactManager.Run(ref info, ref shouldSpawn);
            if (shouldSpawn) GenericPickupController.CreatePickup(info);
        }
    }

    public class GenericPickupController : MonoBehaviour
    {
        public struct CreatePickupInfo
        {
            public PickupIndex pickupIndex;
            public Vector3 position;
        }

        public PickupIndex pickupIndex;

        /// <summary>A pickup lies in the world until a player takes it.</summary>
        public static GenericPickupController CreatePickup(in CreatePickupInfo createPickupInfo)
        {
            var pickup = new GameObject("GenericPickup").AddComponent<GenericPickupController>();
            pickup.pickupIndex = createPickupInfo.pickupIndex;
            pickup.transform.position = createPickupInfo.position;
            Log.Write($"pickup {PickupCatalog.GetItemDef(pickup.pickupIndex).name} lies at {createPickupInfo.position}");
            return pickup;
        }
    }
}

namespace RoR2.Projectile
{
    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab, owner, target;
        public Vector3 position;
        public Quaternion rotation;
        public float damage, force, speedOverride;
        public bool crit, useSpeedOverride, useFuseOverride;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
        public DamageType? damageTypeOverride;
    }

    public class ProjectileController : MonoBehaviour
    {
        public string startSound;
        public GameObject ghostPrefab;
    }

    public class ProjectileImpactExplosion : MonoBehaviour
    {
        public GameObject impactEffect;
    }

    public class ProjectileGhostController : MonoBehaviour { }

    public class ProjectileManager
    {
        public static ProjectileManager instance = new ProjectileManager();

        /// <summary>Posts the start sound and strikes the first body along the direction; the impact
        /// explosion spawns its effect and deals the damage.</summary>
        public void FireProjectile(FireProjectileInfo info)
        {
            // The game spawns a projectile object that flies along its path. This stub spawns
            // nothing and resolves the hit at once against the first body within 1000 units,
            // ignoring speed and fuse overrides and procChainMask.
            GameObject prefab = info.projectilePrefab;
            Log.Write($"projectile {prefab.name} from {info.owner.name}");
            ProjectileController controller = prefab.GetComponent<ProjectileController>();
            if (controller && !string.IsNullOrEmpty(controller.startSound)) AkSoundEngine.PostEvent(controller.startSound, info.owner);
            var ray = new Ray(info.position, info.rotation * Vector3.forward);
            SphereCollider collider = prefab.GetComponent<SphereCollider>();
            CharacterBody target = Targets.FirstAlong(info.owner, ray, 1000f, collider ? collider.radius : 0f, out float distance);
            if (!target) return;
            Vector3 point = ray.GetPoint(distance);
            ProjectileImpactExplosion explosion = prefab.GetComponent<ProjectileImpactExplosion>();
            if (explosion) EffectManager.SpawnEffect(explosion.impactEffect, new EffectData { origin = point }, true);
            target.healthComponent.TakeDamage(new DamageInfo
            {
                attacker = info.owner, inflictor = info.owner, damage = info.damage, crit = info.crit, position = point,
                force = info.force, damageType = info.damageTypeOverride ?? DamageType.Generic, damageColorIndex = info.damageColorIndex
            });
        }
    }
}

namespace RoR2.UI
{
    public static class CrosshairUtils
    {
        public enum OverridePriority { Sprint, Skill }

        internal static readonly List<OverrideRequest> requests = new List<OverrideRequest>();

        public class OverrideRequest : IDisposable
        {
            internal CharacterBody body;
            internal GameObject prefab;

            public void Dispose()
            {
                if (!requests.Remove(this)) return;
                Log.Write($"crosshair {body.name}: {Game.Crosshair(body)}");
            }
        }

        /// <summary>Sets the body's crosshair until the request is disposed.</summary>
        public static OverrideRequest RequestOverrideForBody(CharacterBody body, GameObject crosshairPrefab, OverridePriority priority)
        {
            // The priority argument is ignored, so the latest request is the one logged. In the
            // game, the request with the highest priority decides the crosshair.
            var request = new OverrideRequest { body = body, prefab = crosshairPrefab };
            requests.Add(request);
            Log.Write($"crosshair {body.name}: {crosshairPrefab.name}");
            return request;
        }
    }

    public class CrosshairController : MonoBehaviour
    {
        public struct SpritePosition
        {
            public Vector3 zeroPosition;
        }

        public SpritePosition[] spriteSpreadPositions;
    }

    public class LanguageTextMeshController : MonoBehaviour { }

    public class TooltipProvider : MonoBehaviour
    {
        public string overrideTitleText, overrideBodyText;
    }
}
