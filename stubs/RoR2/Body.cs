// Stand-in for the game's bodies, masters and models (RoR2): stats, health and death, inventory,
// movement, input, the model's parts and skins.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using StandIn;
using UnityEngine;

namespace RoR2
{
    public enum HullClassification { Human, Golem, BeetleQueen }

    public class CharacterBody : MonoBehaviour
    {
        [Flags]
        public enum BodyFlags { None = 0, IgnoreFallDamage = 1, ImmuneToExecutes = 2 }

        public static event Action<CharacterBody> onBodyInventoryChangedGlobal;

        public string baseNameToken, subtitleNameToken;
        public BodyFlags bodyFlags;
        public bool rootMotionInMainState;
        public float mainRootSpeed;
        public float baseMaxHealth, levelMaxHealth, baseRegen, levelRegen, baseMaxShield, levelMaxShield;
        public float baseMoveSpeed, levelMoveSpeed, baseAcceleration, baseJumpPower, levelJumpPower;
        public float baseDamage, levelDamage, baseAttackSpeed, levelAttackSpeed, baseCrit, levelCrit, baseArmor, levelArmor;
        public int baseJumpCount;
        public float sprintingSpeedMultiplier;
        public bool wasLucky, hideCrosshair, isChampion;
        public Transform aimOriginTransform;
        public HullClassification hullClassification;
        public Texture portraitIcon;
        public Component currentVehicle;
        public uint skinIndex;
        public Color bodyColor;

        public float level = 1f;
        public float maxHealth { get; private set; }
        public float regen { get; private set; }
        public float moveSpeed { get; private set; }
        public float damage { get; private set; }
        public float attackSpeed { get; private set; }
        public float crit { get; private set; }
        public float armor { get; private set; }
        public bool isSprinting { get; set; }

        public CharacterMaster master { get; internal set; }
        public Inventory inventory => master ? master.inventory : null;
        public GameObject masterObject => master ? master.gameObject : null;
        public Vector3 corePosition => transform.position;
        public Vector3 aimOrigin => aimOriginTransform ? aimOriginTransform.position : transform.position;
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public HurtBox mainHurtBox
        {
            get
            {
                Transform model = GetComponent<ModelLocator>()?.modelTransform;
                return model ? model.GetComponent<HurtBoxGroup>()?.mainHurtBox : null;
            }
        }

        readonly Dictionary<BuffDef, int> buffs = new Dictionary<BuffDef, int>();
        public IEnumerable<KeyValuePair<BuffDef, int>> activeBuffs => buffs.Where(b => b.Value > 0);

        void Start()
        {
            RecalculateStats();
            HealthComponent health = healthComponent;
            if (health) health.health = health.fullHealth;
        }

        /// <summary>Base plus level stats, then the stat hook's multipliers and crit.</summary>
        public void RecalculateStats()
        {
            // Items and buffs reach these stats only through the stat hook in this stub; the
            // game's RecalculateStats also applies its own items and buffs itself.
            var args = R2API.RecalculateStatsAPI.Collect(this);
            float levels = level - 1f;
            maxHealth = (baseMaxHealth + levelMaxHealth * levels) * (1f + args.healthMultAdd);
            regen = (baseRegen + levelRegen * levels) * (1f + args.regenMultAdd);
            moveSpeed = (baseMoveSpeed + levelMoveSpeed * levels) * (1f + args.moveSpeedMultAdd);
            damage = (baseDamage + levelDamage * levels) * (1f + args.damageMultAdd);
            attackSpeed = (baseAttackSpeed + levelAttackSpeed * levels) * (1f + args.attackSpeedMultAdd);
            crit = baseCrit + levelCrit * levels + args.critAdd;
            armor = baseArmor + levelArmor * levels;
        }

        public int GetBuffCount(BuffDef buffDef) => buffDef != null && buffs.TryGetValue(buffDef, out int n) ? n : 0;
        public bool HasBuff(BuffDef buffDef) => GetBuffCount(buffDef) > 0;
        public void AddBuff(BuffDef buffDef) => SetBuff(buffDef, buffDef.canStack || !HasBuff(buffDef) ? GetBuffCount(buffDef) + 1 : 1);
        public void RemoveBuff(BuffDef buffDef) => SetBuff(buffDef, Math.Max(0, GetBuffCount(buffDef) - 1));

        void SetBuff(BuffDef buffDef, int count)
        {
            if (count == GetBuffCount(buffDef)) return;
            Log.Write($"buff {buffDef.name} {(count > GetBuffCount(buffDef) ? "+" : "-")}1 on {name} ({count})");
            buffs[buffDef] = count;
            RecalculateStats();
        }

        /// <summary>
        /// Does nothing in this stub; in the game it widens the crosshair's spread.
        /// </summary>
        public void AddSpreadBloom(float value) { }

        internal void OnInventoryChanged()
        {
            RecalculateStats();
            onBodyInventoryChangedGlobal?.Invoke(this);
        }
    }

    public class HealthComponent : MonoBehaviour
    {
        public float health, shield, barrier, magnetiCharge;
        public CharacterBody body;
        public bool dontShowHealthbar;
        public float globalDeathEventChanceCoefficient;
        bool dead;

        public float fullHealth => body ? body.maxHealth : health;
        public bool alive => !dead;

        void Awake() => body = GetComponent<CharacterBody>();

        public void TakeDamage(DamageInfo damageInfo) => On.RoR2.HealthComponent.Run(this, damageInfo, Apply);

        /// <summary>The game's own part of a hit: rejected hits do nothing, crits double, and at 0 the body dies.</summary>
        static void Apply(HealthComponent self, DamageInfo damageInfo)
        {
            if (!self.alive) return;
            string attacker = damageInfo.attacker ? damageInfo.attacker.name : "nobody";
            if (damageInfo.rejected)
            {
                Log.Write($"damage {self.name}: rejected, from {attacker}");
                return;
            }
            // Armor, shield and barrier take nothing off a hit in this stub; the game's TakeDamage
            // reduces damage by armor and spends barrier and shield before health.
            float amount = damageInfo.damage * (damageInfo.crit ? 2f : 1f);
            self.health = Math.Max(0f, self.health - amount);
            Log.Write($"damage {self.name}: {amount:0.##} from {attacker}{(damageInfo.crit ? " crit" : "")}{(damageInfo.damageType != DamageType.Generic ? " " + damageInfo.damageType : "")}, health {self.health:0.##}");
            if (self.health <= 0f) self.Die(damageInfo);
        }

        void Die(DamageInfo damageInfo)
        {
            dead = true;
            Log.Write($"death {name}");
            GlobalEventManager.onCharacterDeathGlobal?.Invoke(new DamageReport(damageInfo, this));
            var deathBehavior = GetComponent<CharacterDeathBehavior>();
            if (deathBehavior) deathBehavior.OnDeath();
            else Destroy(gameObject);
        }
    }

    public class DamageInfo
    {
        public GameObject attacker, inflictor;
        public float damage, force, procCoefficient;
        public bool crit, rejected;
        public Vector3 position;
        public DamageType damageType;
        public DamageColorIndex damageColorIndex;
    }

    public class DamageReport
    {
        public DamageInfo damageInfo;
        public HealthComponent victim;
        public CharacterBody victimBody, attackerBody;
        public GameObject attacker;

        public DamageReport(DamageInfo damageInfo, HealthComponent victim)
        {
            this.damageInfo = damageInfo;
            this.victim = victim;
            victimBody = victim.body;
            attacker = damageInfo.attacker;
            attackerBody = attacker ? attacker.GetComponent<CharacterBody>() : null;
        }
    }

    public static class GlobalEventManager
    {
        public static Action<DamageReport> onCharacterDeathGlobal;
    }

    public class CharacterDeathBehavior : MonoBehaviour
    {
        public EntityStateMachine deathStateMachine;
        public SerializableEntityStateType deathState;

        /// <summary>The body's other machines go idle first, then the death state is entered.</summary>
        public void OnDeath()
        {
            foreach (EntityStateMachine machine in GetComponents<EntityStateMachine>())
                if (machine != deathStateMachine) machine.SetState(new Idle());
            deathStateMachine.SetState(EntityStateCatalog.InstantiateState(deathState));
        }
    }

    public class RagdollController : MonoBehaviour
    {
        public Transform[] bones;

        /// <summary>
        /// Only logs in this stub; the game's RagdollController hands the bones to physics and
        /// pushes them with the force.
        /// </summary>
        public void BeginRagdoll(Vector3 force) => Log.Write($"ragdoll {name}: {bones.Length} bones");
    }

    public class CharacterMaster : MonoBehaviour
    {
        public GameObject bodyPrefab;
        internal CharacterBody body;

        public Inventory inventory => GetComponent<Inventory>();
        public CharacterBody GetBody() => body;
    }

    public class Inventory : MonoBehaviour
    {
        readonly Dictionary<ItemDef, int> counts = new Dictionary<ItemDef, int>();
        public IEnumerable<KeyValuePair<ItemDef, int>> items => counts.Where(i => i.Value > 0);

        public int GetItemCount(ItemDef itemDef) => itemDef != null && counts.TryGetValue(itemDef, out int n) ? n : 0;

        public void GiveItem(ItemDef itemDef, int count = 1) => Change(itemDef, count);

        public void RemoveItem(ItemDef itemDef, int count = 1) => Change(itemDef, -Math.Min(count, GetItemCount(itemDef)));

        void Change(ItemDef itemDef, int delta)
        {
            if (delta == 0) return;
            counts[itemDef] = GetItemCount(itemDef) + delta;
            Log.Write($"item {itemDef.name} {delta:+0;-0} ({counts[itemDef]})");
            CharacterBody body = GetComponent<CharacterMaster>()?.GetBody();
            if (body) body.OnInventoryChanged();
        }
    }

    public enum ItemIndex { None = -1 }
    public enum ItemTier { Tier1, Tier2, Tier3, Lunar, Boss, NoTier }

    public class ItemDef : ScriptableObject
    {
        public ItemIndex itemIndex = ItemIndex.None;
        public string nameToken, descriptionToken;
        public ItemTier deprecatedTier;
        public bool hidden;
    }

    public class BuffDef : ScriptableObject
    {
        public bool canStack, isHidden;
        public Sprite iconSprite;
        public Color buffColor;
    }

    public class UnlockableDef : ScriptableObject { }

    public class SurvivorDef : ScriptableObject
    {
        public string cachedName, descriptionToken, outroFlavorToken, mainEndingEscapeFailureFlavorToken;
        public UnlockableDef unlockableDef;
        public Color primaryColor;
        public GameObject bodyPrefab, displayPrefab;
        public float desiredSortPosition;
    }

    public class CharacterMotor : MonoBehaviour
    {
        public const float gravity = 30f;
        public float walkSpeedPenaltyCoefficient, mass, airControl;
        public CharacterDirection characterDirection;
        public bool muteWalkMotion, disableAirControlUntilCollision, generateParametersOnAwake;
        public Vector3 moveDirection, velocity;
        public bool isGrounded { get; private set; }

        /// <summary>Moves by moveDirection at the body's move speed and by velocity, with gravity down to the floor at y = 0.</summary>
        void FixedUpdate()
        {
            // The floor is the plane y = 0 in this stub; the game's motor moves through the
            // kinematic character controller against the level's colliders.
            var body = GetComponent<CharacterBody>();
            float dt = Time.fixedDeltaTime;
            if (isGrounded)
            {
                // Ground friction brings sideways momentum to rest at the body's acceleration.
                var flat = new Vector3(velocity.x, 0f, velocity.z);
                float slowed = Math.Max(0f, flat.magnitude - (body ? body.baseAcceleration : 0f) * dt);
                flat = flat.normalized * slowed;
                velocity = new Vector3(flat.x, velocity.y, flat.z);
            }
            velocity += Vector3.down * gravity * dt;
            Vector3 position = transform.position + moveDirection * (body ? body.moveSpeed : 0f) * dt + velocity * dt;
            isGrounded = position.y <= 0f;
            if (isGrounded)
            {
                position.y = 0f;
                if (velocity.y < 0f) velocity.y = 0f;
            }
            transform.position = position;
        }
    }

    public class CharacterDirection : MonoBehaviour
    {
        public Vector3 moveVector;
        public Transform targetTransform, overrideAnimatorForwardTransform;
        public Component rootMotionAccumulator;
        public Animator modelAnimator;
        public bool driveFromRootRotation;
        public float turnSpeed;

        public Vector3 forward => targetTransform ? targetTransform.forward : transform.forward;

        void FixedUpdate()
        {
            var flat = new Vector3(moveVector.x, 0f, moveVector.z);
            // Snaps to the move direction in one step here; the game's CharacterDirection turns
            // toward it at turnSpeed.
            if (targetTransform && flat != Vector3.zero) targetTransform.rotation = Quaternion.LookRotation(flat);
        }
    }

    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down, wasDown;
            public bool justPressed => down && !wasDown;
            public void PushState(bool newState)
            {
                wasDown = down;
                down = newState;
            }
        }

        public Vector3 moveVector;
        public Vector3 aimDirection = Vector3.forward;
        public ButtonState skill1, skill2, skill3, skill4, jump;

        public Ray GetAimRay() => new Ray(GetComponent<CharacterBody>().aimOrigin, aimDirection);
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform, modelBaseTransform;
        public bool dontReleaseModelOnDeath, autoUpdateModelTransform, dontDetatchFromParent, noCorpse, normalizeToFloor, preserveModel;
    }

    public class TemporaryOverlay : MonoBehaviour { }

    public class CharacterModel : MonoBehaviour
    {
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public UnityEngine.Rendering.ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
        }

        public CharacterBody body;
        public RendererInfo[] baseRendererInfos;
        public bool autoPopulateLightInfos;
        public int invisibilityCount;
        public List<TemporaryOverlay> temporaryOverlays;
        public SkinnedMeshRenderer mainSkinnedMeshRenderer;
    }

    public class SkinDef : ScriptableObject
    {
        public struct GameObjectActivation
        {
            public GameObject gameObject;
            public bool shouldActivate;
        }
        public struct MeshReplacement { }
        public struct MinionSkinReplacement { }
        public struct ProjectileGhostReplacement { }

        public string nameToken;
        public Sprite icon;
        public GameObject rootObject;
        public CharacterModel.RendererInfo[] rendererInfos = new CharacterModel.RendererInfo[0];
        public GameObjectActivation[] gameObjectActivations = new GameObjectActivation[0];

        /// <summary>Sets each activation and renderer material on the matching object of the given model.</summary>
        public void Apply(GameObject modelObject)
        {
            // Only activations and materials are set in this stub; the game's SkinDef.Apply also
            // swaps meshes and applies the other replacements.
            foreach (GameObjectActivation activation in gameObjectActivations)
            {
                Transform target = Match(modelObject.transform, activation.gameObject.transform);
                if (target) target.gameObject.SetActive(activation.shouldActivate);
            }
            foreach (CharacterModel.RendererInfo info in rendererInfos)
            {
                Transform target = Match(modelObject.transform, info.renderer.transform);
                if (target) target.GetComponent<Renderer>().material = info.defaultMaterial;
            }
        }

        /// <summary>Follows the source's child-index path from rootObject down the live model.</summary>
        Transform Match(Transform model, Transform source)
        {
            var path = new List<int>();
            for (Transform t = source; t != rootObject.transform; t = t.parent)
            {
                if (t.parent == null) return null;
                path.Insert(0, t.parent.children.IndexOf(t));
            }
            foreach (int index in path)
            {
                if (index >= model.childCount) return null;
                model = model.GetChild(index);
            }
            return model;
        }
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins;

        void Start()
        {
            // Only a spawned body's model takes its skin here; a copy such as a lobby display keeps
            // pointing at the prefab's body, which is not in the world.
            CharacterBody body = GetComponent<CharacterModel>()?.body;
            if (body && body.gameObject.inWorld && skins != null && body.skinIndex < skins.Length) skins[body.skinIndex].Apply(gameObject);
        }
    }

    public class HurtBox : MonoBehaviour
    {
        public enum DamageModifier { Normal, SniperTarget, Weak, Barrier }
        public HealthComponent healthComponent;
        public bool isBullseye;
        public DamageModifier damageModifier;
        public HurtBoxGroup hurtBoxGroup;
        public int indexInGroup;
    }

    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox mainHurtBox;
        public int bullseyeCount;
        public HurtBox[] hurtBoxes;
    }

    public class CharacterCameraParams : ScriptableObject
    {
        public CharacterCameraParamsData data;
    }

    public struct CharacterCameraParamsData
    {
        public Vector3 idealLocalCameraPos;
    }

    public class CameraTargetParams : MonoBehaviour
    {
        public class AimRequest : IDisposable
        {
            public void Dispose() { }
        }

        public CharacterCameraParams cameraParams;
        public Transform cameraPivotTransform;
        public Vector2 recoil;
        public bool dontRaycastToPivot;
    }

    public class Interactor : MonoBehaviour
    {
        public float maxInteractionDistance;
    }

    public class InteractionDriver : MonoBehaviour
    {
        public bool highlightInteractor;
    }

    public class SfxLocator : MonoBehaviour
    {
        public string deathSound, barkSound, openSound, landingSound, fallDamageSound, aliveLoopStart, aliveLoopStop;
    }

    public class FootstepHandler : MonoBehaviour
    {
        public string baseFootstepString, sprintFootstepOverrideString;
        public bool enableFootstepDust;
        public GameObject footstepDustPrefab;
    }

    public class SkateSparks : MonoBehaviour
    {
        public float maxStress, minStressForEmission, overspeedStressCoefficient, accelerationStressCoefficient, perpendicularTravelStressCoefficient, maxEmissionRate, landingStress;
        public ParticleSystem leftParticleSystem;
    }
}

/// <summary>
/// FindChild searches the hierarchy by name in this stub; the game's ChildLocator looks names up in
/// its own list of named transforms, so only listed children are found there.
/// </summary>
public class ChildLocator : MonoBehaviour
{
    /// <summary>The first descendant with that name, depth first.</summary>
    public Transform FindChild(string childName) => GetComponentsInChildren<Transform>(true).Skip(1).FirstOrDefault(t => t.name == childName);
}
