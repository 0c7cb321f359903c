using System;
using System.Collections.Generic;
using System.Linq;
using RoR2;
using RoR2.Skills;
using R2API;
using UnityEngine;
using System.Reflection;
using RewiredConsts;
using Rewired;
using EntityStates;
using UnityEngine.Networking;
using static R2API.LoadoutAPI;
using static RoR2.CharacterModel;
using RoR2.ExpansionManagement;
using Rewired.ComponentControls.Effects;
using R2API.Networking;
using R2API.Networking.Interfaces;
using System.Runtime.CompilerServices;
using HG;
using RoR2.UI;
using static RoR2.RoR2Application;

namespace Bulma
{
    internal class Utils
    {
        public static int dbCount = 1;

        /// <summary>
        /// Creates a new EntityStateMachine component with the specified settings.
        /// </summary>
        /// <typeparam name="T">An EntityState to be used to get the SerializableEntityStateType.</typeparam>
        /// <param name="obj">The GameObject the EntityStateMachine will be attached to.</param>
        /// <param name="customName">The custom name for the EntityStateMachine.</param>
        /// <returns>The new EntityStateMachine.</returns>
        public static EntityStateMachine NewStateMachine<T>(GameObject obj, string customName) where T : EntityState
        {
            // The same state type is used for both the initial and the main state.
            var esmt = new SerializableEntityStateType(typeof(T));
            EntityStateMachine esm = obj.AddComponent<EntityStateMachine>();
            esm.customName = customName;
            esm.initialStateType = esmt;
            esm.mainStateType = esmt;
            return esm;
        }

        /// <summary>
        /// Creates and adds a new GenericSkill component to a target GameObject.
        /// </summary>
        /// <param name="obj">The GameObject the component will be attached to.</param>
        /// <param name="skilldef">The SkillDef to be added to the GenericSkill's SkillFamily.</param>
        /// <returns>The new GenericSkill.</returns>
        public static GenericSkill NewGenericSkill(GameObject obj, SkillDef skill)
        {
            GenericSkill g = obj.AddComponent<GenericSkill>();

            SkillFamily skillFamily = ScriptableObject.CreateInstance<SkillFamily>();
            skillFamily.variants = new SkillFamily.Variant[1];
            // The family is assigned through the backing field.
            g._skillFamily = skillFamily;

            SkillFamily f = g.skillFamily;
            f.variants[0] = new SkillFamily.Variant
            {
                skillDef = skill,
                viewableNode = new ViewablesCatalog.Node(skill.skillNameToken, false, null)
            };

            // Registering the family lets the game catalog it with the skill.
            ContentAddition.AddSkillFamily(f);

            return g;
        }

        public static void AddAlt(SkillFamily skillFamily, SkillDef SkillDef)
        {
            // Grows the variants array by one and appends the skill as the last variant.
            Array.Resize(ref skillFamily.variants, skillFamily.variants.Length + 1);
            skillFamily.variants[skillFamily.variants.Length - 1] = new SkillFamily.Variant
            {
                skillDef = SkillDef,
                viewableNode = new ViewablesCatalog.Node(SkillDef.skillNameToken, false, null)
            };
        }

        /// <summary>
        /// Creates and adds a new BuffDef.
        /// </summary>
        /// <param name="name">The new BuffDef's name.</param>
        /// <param name="stack">Whether the buff can stack.</param>
        /// <param name="hidden">Whether the new buff is hidden.</param>
        /// <param name="sprite">The new buff's icon.</param>
        /// <param name="color">The new buff's color.</param>
        /// <returns>The new BuffDef.</returns>
        public static BuffDef NewBuffDef(string name, bool stack, bool hidden, Sprite sprite, Color color)
        {
            BuffDef BuffDef = ScriptableObject.CreateInstance<BuffDef>();
            BuffDef.name = name;
            BuffDef.canStack = stack;
            BuffDef.isHidden = hidden;
            BuffDef.iconSprite = sprite;
            BuffDef.buffColor = color;
            ContentAddition.AddBuffDef(BuffDef);
            return BuffDef;
        }

        /// <summary>
        /// Creates and adds a new dragon ball ItemDef, named with dbCount. It has no tier, so it
        /// never shows up in chests; only kills drop it.
        /// </summary>
        /// <returns>The new ItemDef.</returns>
        public static ItemDef NewDragonBall()
        {
            ItemDef itemDef = ScriptableObject.CreateInstance<ItemDef>();
            itemDef.name = "DragonBall" + dbCount++;
            itemDef.nameToken = "BULMA_DRAGONBALL_ITEM_NAME";
            itemDef.descriptionToken = "BULMA_DRAGONBALL_ITEM_DESCRIPTION";
            itemDef.deprecatedTier = ItemTier.NoTier;
            ContentAddition.AddItemDef(itemDef);
            return itemDef;
        }

        /// <summary>
        /// Adds a ObjectScaleCurve component to a target GameObject. Use before destroy.
        /// </summary>
        /// <param name="target">The GameObject to be added to.</param>
        /// <param name="timeMax">The duration of the animation in seconds.</param>
        /// <param name="curve">The animation curve.</param>
        /// <returns>The new ObjectScaleCurve.</returns>
        public static ObjectScaleCurve AddScaleComponent(GameObject target, float timeMax, AnimationCurve curve)
        {
            ObjectScaleCurve c = target.AddComponent<ObjectScaleCurve>();
            // Only the overall curve drives the scale. The per-axis curves are ignored.
            c.useOverallCurveOnly = true;
            c.timeMax = timeMax;
            c.overallCurve = curve;
            return c;
        }
        /// <summary>
        /// Adds a ObjectScaleCurve component to a target GameObject. Use before destroy.
        /// </summary>
        /// <param name="target">The GameObject to be added to.</param>
        /// <param name="timeMax">The duration of the animation in seconds.</param>
        /// <returns>The new ObjectScaleCurve.</returns>
        public static ObjectScaleCurve AddScaleComponent(GameObject target, float timeMax)
        {
            ObjectScaleCurve c = target.AddComponent<ObjectScaleCurve>();
            c.useOverallCurveOnly = true;
            c.timeMax = timeMax;
            // Scale grows linearly from 0 to 1 over timeMax.
            c.overallCurve = AnimationCurve.Linear(0, 0, 1, 1);
            return c;
        }

        public static RotateAroundAxis AddRotationComponent(GameObject target, float speed, RotateAroundAxis.RotationAxis axis)
        {
            RotateAroundAxis r = target.AddComponent<RotateAroundAxis>();
            // Fast mode is needed for fastRotationSpeed to take effect.
            r.speed = RotateAroundAxis.Speed.Fast;
            r.fastRotationSpeed = speed;
            r.rotateAroundAxis = axis;
            return r;
        }

        public static GameObject NewDisplayModel(GameObject model, string name)
        {
            GameObject DisplayModel = PrefabAPI.InstantiateClone(model, name, false);
            // The display copy is made 25% larger than the source model.
            DisplayModel.transform.localScale = Vector3.one * 1.25f;

            Animator a = DisplayModel.GetComponentInChildren<Animator>();
            a.runtimeAnimatorController = Assets.Load<RuntimeAnimatorController>("displayAnimator");
            DisplayModel.AddComponent<DisplayModelBehaviour>().animator = a;
            return DisplayModel;
        }

        /// <summary>
        /// Creates a new Sprite using a Texture2D
        /// </summary>
        /// <param name="tex">The texture the sprite will get created from.</param>
        /// <returns>The new sprite.</returns>
        internal static Sprite CreateSprite(Texture2D tex)
        {
            // Covers the full texture, with the pivot at the centre and 128 pixels per unit.
            return Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 128f);
        }
        internal static SkinDefInfo CreateNewSkinDefInfo(SkinnedMeshRenderer[] childList, GameObject rootObject, string skinName, int skinIndex, RoR2.CharacterModel.RendererInfo[] rendererInfos)
        {
            SkinDefInfo skinDefInfo = default;
            skinDefInfo.BaseSkins = Array.Empty<SkinDef>();
            skinDefInfo.MinionSkinReplacements = new SkinDef.MinionSkinReplacement[0];
            skinDefInfo.ProjectileGhostReplacements = new SkinDef.ProjectileGhostReplacement[0];

            List<SkinDef.GameObjectActivation> SkinDefGameObjActivations = new List<SkinDef.GameObjectActivation>();
            string iconName = "";
            foreach (SkinnedMeshRenderer skinnedMeshRenderer in childList)
            {
                bool activate = true;
                // Each skin hides the meshes whose names mark the other two skins. Any other index
                // keeps every mesh and leaves the icon name empty.
                switch (skinIndex)
                {
                    case 0:
                        {
                            iconName = "youthPortrait";
                            if (skinnedMeshRenderer.name.Contains("young") || skinnedMeshRenderer.name.Contains("bunny"))
                                activate = false;
                        }
                        break;
                    case 1:
                        {
                            iconName = "youngPortrait";
                            if (skinnedMeshRenderer.name.Contains("youth") || skinnedMeshRenderer.name.Contains("bunny"))
                                activate = false;
                        }
                        break;
                    case 2:
                        {
                            iconName = "bunnyPortrait";
                            if (skinnedMeshRenderer.name.Contains("young") || skinnedMeshRenderer.name.Contains("youth"))
                                activate = false;
                        }
                        break;
                }
                SkinDef.GameObjectActivation objectActivation = new SkinDef.GameObjectActivation
                {
                    gameObject = skinnedMeshRenderer.gameObject,
                    shouldActivate = activate && !skinnedMeshRenderer.name.Contains("rpg") && !skinnedMeshRenderer.name.Contains("blaster")
                };
                SkinDefGameObjActivations.Add(objectActivation);
            }
            skinDefInfo.GameObjectActivations = SkinDefGameObjActivations.ToArray();
            skinDefInfo.Icon = Assets.MainAssetBundle.LoadAsset<Sprite>(iconName);
            skinDefInfo.MeshReplacements = new SkinDef.MeshReplacement[0];
            skinDefInfo.Name = skinName;
            skinDefInfo.NameToken = skinName;
            skinDefInfo.RendererInfos = rendererInfos;
            skinDefInfo.RootObject = rootObject;
            skinDefInfo.UnlockableDef = null;
            return skinDefInfo;
        }

        /// <summary>
        /// Returns a copy of a specified type of component.
        /// </summary>
        /// <typeparam name="T">The specific type of Component</typeparam>
        /// <param name="original">The source component.</param>
        /// <param name="destination">The Game Object the new copy will be added to.</param>
        /// <returns>A copy of </returns>
        internal static T CopyComponent<T>(T original, GameObject destination) where T : Component
        {
            System.Type type = original.GetType();
            var dst = destination.AddComponent(type) as T;
            // Only public instance fields are copied. Properties and private fields keep the new
            // component's defaults.
            var fields = type.GetFields();
            foreach (var field in fields)
            {
                field.SetValue(dst, field.GetValue(original));
            }
            return dst;
        }
        public static Sprite CreateSpriteFromTexture(Texture2D texture)
        {
            if (texture)
            {
                Sprite ret = Sprite.Create(
                    texture,
                    new Rect(0, 0, texture.width, texture.height),
                    new Vector2(.5f, .5f) // pivot point of sprite (centre)
                    );
                return ret;
            }

            return null;
        }

        public static GameObject FindInActiveObjectByName(string name)
        {
            var objs = Resources.FindObjectsOfTypeAll<Transform>();
            for (int i = 0; i < objs.Length; i++)
            {
                // Skips engine-internal and hidden objects. Inactive scene objects are still
                // found, which GameObject.Find would miss. The first match by name wins.
                if (objs[i].hideFlags == HideFlags.None)
                {
                    if (objs[i].name == name)
                    {
                        return objs[i].gameObject;
                    }
                }
            }
            return null;
        }

        public static GameObject CreateHitbox(string name, Transform parent, Vector3 scale)
        {
            GameObject gameObject = new GameObject(name);
            gameObject.transform.SetParent(parent);
            gameObject.transform.localPosition = Vector3.zero;
            gameObject.transform.localRotation = Quaternion.identity;
            gameObject.transform.localScale = scale;

            // A HitBoxGroup is added to the parent on every call. A second hitbox on the same
            // parent creates another group rather than joining this one.
            HitBoxGroup hbg = parent.gameObject.AddComponent<HitBoxGroup>();
            HitBox hitbox = gameObject.AddComponent<HitBox>();
            // Hitboxes are placed on the projectile layer.
            gameObject.layer = LayerIndex.projectile.intVal;
            hbg.hitBoxes = new HitBox[] { hitbox };
            hbg.groupName = name;
            return gameObject;
        }

        /// <summary>
        /// Registers an effect with proper components.
        /// </summary>
        /// <param name="effect">The GameObject that the effect will be added to.</param>
        /// <param name="duration">Configure this effect to destroy itself after the specified amount of time.</param>
        /// <param name="soundName">The Wwise name of the sound played when the effect is spawned.</param>
        /// <param name="parentToReferencedTransform">Enable this if you want the effect to move with the source. A good example is muzzle flashes.</param>
        /// <param name="positionAtReferencedTransform">Enable this if this effect is to be repositioned after being spawned. A good example is a blood splatter or footstep.</param>
        /// <returns>The new EffectComponent.</returns>
        internal static EffectComponent RegisterEffect(GameObject effect, float duration, string soundName = "", bool parentToReferencedTransform = true, bool positionAtReferencedTransform = true)
        {
            EffectComponent component = effect.GetComponent<EffectComponent>();
            if (!component)
            {
                component = effect.AddComponent<EffectComponent>();
            }
            // Usually effects components require a destroy on timer
            // And a network identity
            // And also a VF Attributes, which handles limits to the amount of vfx of a certain type
            if (!duration.Equals(-1))
            {
                DestroyOnTimer timer = effect.GetComponent<DestroyOnTimer>();
                if (!timer) effect.AddComponent<DestroyOnTimer>().duration = duration;
                else timer.duration = duration;
            }
            // If this object doesn't already have a NetworkIdentity
            if (!effect.GetComponent<NetworkIdentity>()) effect.AddComponent<NetworkIdentity>();
            if (!effect.GetComponent<VFXAttributes>()) effect.AddComponent<VFXAttributes>().vfxPriority = VFXAttributes.VFXPriority.High;

            // Sets the other stuff
            component.applyScale = false;
            // Set to Invalid here. The effect catalog assigns the real index when it registers the
            // effect through ContentAddition.
            component.effectIndex = EffectIndex.Invalid;
            component.parentToReferencedTransform = parentToReferencedTransform;
            component.positionAtReferencedTransform = positionAtReferencedTransform;

            component.soundName = soundName;

            ContentAddition.AddEffect(effect);
            return component;
        }

        /// <summary>
        /// Instantiates a new clone of base material.
        /// </summary>
        /// <param name="tex">The material's new texture.</param>
        /// <returns>The new material.</returns>
        /// 
        public static Material InstantiateMaterial(Texture tex)
        {
            // Each call clones the shared base material, so changes never touch the source asset.
            // Emission and normal maps are cleared, and dithering is turned off.
            Material m = UnityEngine.Object.Instantiate(Prefabs.Load<Material>("RoR2/Base/Commando/matCommandoDualies.mat"));
            if (m)
            {

                m.SetFloat("_DitherOn", 0f);
                m.SetColor("_Color", Color.white);
                m.SetTexture("_MainTex", tex);
                m.SetColor("_EmColor", Color.black);
                m.SetFloat("_EmPower", 0);
                m.SetTexture("_EmTex", null);
                m.SetFloat("_NormalStrength", 1f);
                m.SetTexture("_NormalTex", null);
                // Clearing the keywords turns off every shader feature toggled on the source
                // material.
                m.shaderKeywords = null;
                return m;
            }
            else return m;
        }
        public static Material InstantiateMaterial(Color color, Texture tex, Color emColor, float emPower, Texture emTex, float normStr, Texture normTex)
        {
            // Takes the first default material from the Commando body as the base.
            Material m = UnityEngine.Object.Instantiate(RoR2.LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody").GetComponentInChildren<CharacterModel>().baseRendererInfos[0].defaultMaterial);
            if (m)
            {
                m.SetColor("_Color", color);
                m.SetTexture("_MainTex", tex);
                m.SetColor("_EmColor", emColor);
                m.SetFloat("_EmPower", emPower);
                m.SetTexture("_EmTex", emTex);
                m.SetFloat("_NormalStrength", normStr);
                m.SetTexture("_NormalTex", normTex);
                return m;
            }
            else return m;
        }
        public static Material FindMaterial(string name)
        {
            var mats = Resources.FindObjectsOfTypeAll<Material>();
            for (int i = 0; i < mats.Length; i++)
            {
                // Returns the first visible, loaded material with an exact name match, or null if
                // there is none.
                if (mats[i].hideFlags == HideFlags.None)
                {
                    if (mats[i].name == name)
                    {
                        return mats[i];
                    }
                }
            }
            return null;
        }
    }
}
