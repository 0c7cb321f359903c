// Stand-in for the game's entity states and skills (EntityStates, RoR2, RoR2.Skills): state
// machines, the base states, the character's main state, skill slots, stock and recharge.
using System;
using System.Linq;
using RoR2;
using RoR2.Skills;
using StandIn;
using UnityEngine;
using Object = UnityEngine.Object;

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Stun, Frozen, Vehicle, Death }

    public struct SerializableEntityStateType
    {
        public Type stateType { get; }
        public SerializableEntityStateType(Type stateType) { this.stateType = stateType; }
    }

    public static class EntityStateCatalog
    {
        public static EntityState InstantiateState(SerializableEntityStateType type) => (EntityState)Activator.CreateInstance(type.stateType, true);
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge, age;

        public GameObject gameObject => outer.gameObject;
        public Transform transform => outer.transform;
        public CharacterBody characterBody => GetComponent<CharacterBody>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public CharacterDirection characterDirection => GetComponent<CharacterDirection>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        /// <summary>
        /// This is fixed to true in this stub. In the game it is true only on the machine that has
        /// network authority over the object.
        /// </summary>
        public bool isAuthority => true;

        public T GetComponent<T>() => outer.GetComponent<T>();
        protected static void Destroy(Object obj) => Object.Destroy(obj);

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() => fixedAge += Time.fixedDeltaTime;
        public virtual void Update() => age += Time.deltaTime;
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;

        protected Transform GetModelTransform() => modelLocator ? modelLocator.modelTransform : null;
        protected Animator GetModelAnimator() => GetModelTransform()?.GetComponent<Animator>();
        protected ChildLocator GetModelChildLocator() => GetModelTransform()?.GetComponent<ChildLocator>();
        protected Transform FindModelChild(string childName) => GetModelChildLocator()?.FindChild(childName);

        /// <summary>
        /// The game's PlayAnimation also sets playbackRateParam so that the animation spans
        /// duration. This stub ignores both and only plays the state.
        /// </summary>
        protected void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration)
        {
            Animator animator = GetModelAnimator();
            if (animator) animator.PlayOnLayer(layerName, animationStateName);
        }
    }

    public class BaseState : EntityState
    {
        protected float damageStat, attackSpeedStat, critStat, moveSpeedStat;
        protected bool isGrounded => characterMotor && characterMotor.isGrounded;

        public override void OnEnter()
        {
            base.OnEnter();
            CharacterBody body = characterBody;
            if (!body) return;
            damageStat = body.damage;
            attackSpeedStat = body.attackSpeed;
            critStat = body.crit;
            moveSpeedStat = body.moveSpeed;
        }

        protected Ray GetAimRay() => inputBank ? inputBank.GetAimRay() : new Ray(transform.position, transform.forward);
        /// <summary>
        /// Both of these bodies are empty in this stub. In the game, StartAimMode turns the
        /// character to face its aim for the duration, and AddRecoil kicks the camera within the
        /// given ranges.
        /// </summary>
        protected void StartAimMode(float duration = 2f, bool snap = false) { }
        protected void AddRecoil(float verticalMin, float verticalMax, float horizontalMin, float horizontalMax) { }
        protected bool RollCrit() => Util.CheckRoll(critStat);

        protected OverlapAttack InitMeleeOverlap(float damageCoefficient, GameObject hitEffectPrefab, Transform modelTransform, string hitboxGroupName) => new OverlapAttack
        {
            attacker = gameObject,
            inflictor = gameObject,
            damage = damageCoefficient * damageStat,
            hitEffectPrefab = hitEffectPrefab,
            isCrit = RollCrit(),
            hitBoxGroup = modelTransform.GetComponents<HitBoxGroup>().FirstOrDefault(g => g.groupName == hitboxGroupName)
        };
    }

    public class BaseSkillState : BaseState { }

    /// <summary>Each fixed tick: the jump, then each skill whose button is down, then the move input.</summary>
    public class GenericCharacterMain : BaseState
    {
        protected bool sprintInputReceived;

        public virtual void ProcessJump()
        {
            if (inputBank.jump.justPressed && isGrounded)
            {
                characterMotor.velocity.y = characterBody.baseJumpPower;
                Log.Write($"jump {gameObject.name}");
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            ProcessJump();
            SkillLocator skills = skillLocator;
            InputBankTest input = inputBank;
            if (skills && input)
            {
                Execute(skills.primary, input.skill1);
                Execute(skills.secondary, input.skill2);
                Execute(skills.utility, input.skill3);
                Execute(skills.special, input.skill4);
                characterMotor.moveDirection = input.moveVector;
            }
        }

        static void Execute(GenericSkill skill, InputBankTest.ButtonState button)
        {
            if (!skill || !button.down || (skill.skillDef.mustKeyPress && !button.justPressed)) return;
            skill.ExecuteIfReady();
        }
    }
}

namespace EntityStates.Commando
{
    public class DeathState : BaseState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            SfxLocator sfx = GetComponent<SfxLocator>();
            if (sfx && !string.IsNullOrEmpty(sfx.deathSound)) AkSoundEngine.PostEvent(sfx.deathSound, gameObject);
            RagdollController ragdoll = GetModelTransform()?.GetComponent<RagdollController>();
            if (ragdoll) ragdoll.BeginRagdoll(Vector3.zero);
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}

namespace StandIn
{
    /// <summary>The machines' resting state.</summary>
    public class Idle : EntityStates.EntityState { }

    /// <summary>The Commando body's first state: it hands over to the main state on its first tick.</summary>
    public class SpawnState : EntityStates.BaseState
    {
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            outer.SetNextStateToMain();
        }
    }
}

namespace RoR2
{
    using EntityStates;

    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType, mainStateType;
        public EntityState state { get; private set; }
        EntityState nextState;

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName) =>
            gameObject.GetComponents<EntityStateMachine>().FirstOrDefault(m => m.customName == customName);

        void Start()
        {
            if (state == null) SetState(EntityStateCatalog.InstantiateState(initialStateType));
        }

        void FixedUpdate()
        {
            if (nextState != null) SetState(nextState);
            state?.FixedUpdate();
        }

        void Update() => state?.Update();

        public void SetNextState(EntityState newNextState) => nextState = newNextState;

        public void SetNextStateToMain() => SetNextState(EntityStateCatalog.InstantiateState(mainStateType));

        public void SetState(EntityState newState)
        {
            nextState = null;
            newState.outer = this;
            state?.OnExit();
            state = newState;
            Log.Write($"state {customName}: {newState.GetType().Name}");
            state.OnEnter();
        }

        public bool CanInterruptState(InterruptPriority interruptPriority) =>
            (nextState ?? state)?.GetMinimumInterruptPriority() <= interruptPriority;
    }

    public class NetworkStateMachine : MonoBehaviour
    {
        public EntityStateMachine[] stateMachines;
    }

    public class SkillLocator : MonoBehaviour
    {
        public struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken, skillDescriptionToken;
            public Sprite icon;
        }

        public GenericSkill primary, secondary, utility, special;
        public PassiveSkill passiveSkill;
    }

    public static class ViewablesCatalog
    {
        public class Node
        {
            /// <summary>
            /// This stub discards every argument. The game's Node keeps its name, its folder flag
            /// and its link to the parent node.
            /// </summary>
            public Node(string name, bool isFolder, Node parent = null) { }
        }
    }

    public class GenericSkill : MonoBehaviour
    {
        public enum SkillOverridePriority { Default, Loadout, Upgrade, Contextual, Replacement }

        public SkillFamily _skillFamily;
        public SkillFamily skillFamily => _skillFamily;
        public SkillDef skillDef { get; private set; }
        public SkillDef.BaseSkillInstanceData skillInstanceData;
        public int stock;
        public float rechargeStopwatch;
        readonly System.Collections.Generic.List<(object source, SkillDef skill, SkillOverridePriority priority)> overrides =
            new System.Collections.Generic.List<(object, SkillDef, SkillOverridePriority)>();

        public int maxStock => skillDef ? skillDef.baseMaxStock : 0;
        public EntityStateMachine stateMachine => EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName);

        /// <summary>A new body starts with every slot full.</summary>
        void Awake()
        {
            UpdateSkill();
            stock = maxStock;
        }

        /// <summary>Shows the family's first variant, or the override with the highest priority.</summary>
        void UpdateSkill()
        {
            SkillDef next = overrides.Count > 0
                ? overrides.OrderByDescending(o => o.priority).First().skill
                : skillFamily?.variants[0].skillDef;
            if (next == skillDef) return;
            skillDef = next;
            skillInstanceData = next?.OnAssigned(this);
            if (next && next.fullRestockOnAssign) stock = maxStock;
        }

        public void SetSkillOverride(object source, SkillDef skill, SkillOverridePriority priority)
        {
            overrides.Add((source, skill, priority));
            UpdateSkill();
        }

        public void UnsetSkillOverride(object source, SkillDef skill, SkillOverridePriority priority)
        {
            overrides.Remove((source, skill, priority));
            UpdateSkill();
        }

        public bool HasSkillOverrideOfPriority(SkillOverridePriority priority) => overrides.Any(o => o.priority == priority);

        public bool CanExecute() => skillDef && skillDef.CanExecute(this);
        public bool IsReady() => skillDef && skillDef.IsReady(this);

        public bool ExecuteIfReady()
        {
            if (!CanExecute()) return false;
            stock -= skillDef.stockToConsume;
            stateMachine.SetNextState(EntityStateCatalog.InstantiateState(skillDef.activationState));
            return true;
        }

        /// <summary>While short of stock, the stopwatch runs (not while the skill's own state runs, for
        /// beginSkillCooldownOnSkillEnd) and each interval adds rechargeStock, capped.</summary>
        void FixedUpdate()
        {
            if (!skillDef || stock >= maxStock) return;
            if (skillDef.beginSkillCooldownOnSkillEnd && stateMachine?.state?.GetType() == skillDef.activationState.stateType) return;
            rechargeStopwatch += Time.fixedDeltaTime;
            if (rechargeStopwatch < skillDef.baseRechargeInterval) return;
            rechargeStopwatch -= skillDef.baseRechargeInterval;
            stock = Math.Min(maxStock, stock + skillDef.rechargeStock);
        }
    }
}

namespace RoR2.Skills
{
    using EntityStates;

    public class SkillFamily : ScriptableObject
    {
        public struct Variant
        {
            public SkillDef skillDef;
            public ViewablesCatalog.Node viewableNode;
        }

        public Variant[] variants;
    }

    public class SkillDef : ScriptableObject
    {
        public class BaseSkillInstanceData { }

        public string skillName, skillNameToken, skillDescriptionToken, activationStateMachineName;
        public SerializableEntityStateType activationState;
        public Sprite icon;
        public int baseMaxStock = 1, rechargeStock = 1, requiredStock = 1, stockToConsume = 1;
        public float baseRechargeInterval;
        public bool beginSkillCooldownOnSkillEnd, canceledFromSprinting, fullRestockOnAssign, isCombatSkill, mustKeyPress, cancelSprintingOnActivation;
        public InterruptPriority interruptPriority;

        public virtual BaseSkillInstanceData OnAssigned(GenericSkill skillSlot) => null;

        public virtual bool CanExecute(GenericSkill skillSlot) =>
            skillSlot.stateMachine && skillSlot.stateMachine.CanInterruptState(interruptPriority) && skillSlot.stock >= requiredStock;

        public virtual bool IsReady(GenericSkill skillSlot) => skillSlot.stock >= requiredStock;
    }
}
