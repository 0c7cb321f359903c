/*
 * Builds a playable survivor for the game when the plugin loads, and registers it. Awake runs a
 * fixed sequence: it binds a config entry, loads assets and shared prefabs, builds the body,
 * registers entity states, registers the survivor and its skills, then installs hooks.
 * CreatePrefab must run before RegisterCharacter, because the survivor, display model, AI master
 * and every skill setup method read the static characterPrefab it fills. The body is cloned from
 * the Commando body and stripped of its model, camera pivot and aim origin. It is then rebuilt
 * around a model from the asset bundle, with renderers, skins, hurtboxes, ragdoll bones, car
 * effects and a hitbox. SkillSetup replaces the cloned skill components with a passive and four
 * new slots, and passes two extra skill definitions to the Special and Utility state classes
 * through static fields.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using DBZUtilities;
using EntityStates;
using R2API;
using R2API.Utils;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace Bulma
{
    /// <summary>
    /// BepInEx will not load this plugin unless every hard dependency is present, and it loads
    /// those first; the soft dependency is only ordered first when it happens to be installed.
    /// NetworkCompatibility makes every player in a multiplayer session need this mod at the same
    /// version.
    /// </summary>
    [BepInDependency("com.bepis.r2api.networking", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.Garterio.DBZUtils", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("com.bepis.r2api.loadout", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.language", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.content_management", BepInDependency.DependencyFlags.HardDependency)]
    [BepInPlugin(MODUID, MODNAME, VERSION)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]
    [BepInDependency("com.bepis.r2api.prefab", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.recalculatestats", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.sound", BepInDependency.DependencyFlags.HardDependency)]
    public class MainPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Passed to BepInPlugin as the plugin's unique id; BepInEx also names this plugin's config
        /// file after it, so changing it starts users on a fresh config.
        /// </summary>
        public const string MODUID = "com.Garterio.Bulma";
        public const string MODNAME = "Bulma";
        public const string VERSION = "1.0.1";
        public const string SURVIVORNAME = "Bulma";
        public const string SURVIVORNAMEKEY = "BULMA";

        /// <summary>
        /// Shared by the body's bodyColor and the survivor's primaryColor, so both always show the
        /// same grey.
        /// </summary>
        private static readonly Color characterColor = new Color(0.7f, 0.7f, 0.7f);
        
        /// <summary>
        /// Null until CreatePrefab runs; RegisterCharacter, SkillSetup and every slot setup method
        /// dereference it, so they depend on Awake's ordering.
        /// </summary>
        public static GameObject characterPrefab;
        /// <summary>
        /// Public and static so other code can read the configured value; Awake binds it, with a
        /// default of 15.
        /// </summary>
        public static ConfigEntry<int> dragonballPercentage;

        private void Awake()
        {
            // Bound in section "Chance To Drop DragonBalls On Kill" under key "Chance". The empty
            // ConfigDescription sets no acceptable range, so any integer a user writes into the
            // config file is accepted as is.
            dragonballPercentage = Config.Bind("Chance To Drop DragonBalls On Kill", "Chance", 15, new ConfigDescription(""));
            // Must precede CreatePrefab, which loads the model, the portrait and the
            // ragdoll-independent sprites from Assets.MainAssetBundle.
            Assets.PopulateAssets();
            // Must precede CreatePrefab and RegisterCharacter, which both call Prefabs.Load.
            Prefabs.CreatePrefabs();
            CreatePrefab();
            // Registers the state types before RegisterCharacter builds skill definitions whose
            // activation states point at them.
            RegisterStates();
            RegisterCharacter();
            Hook.Hooks();
            // Extra integration runs only when ModCompat reports the soft dependency as available,
            // so the plugin still loads without it.
            if(ModCompat.DBZUtilsEnabled){ModCompat.AddDBZUtilsSupport();}
        }

        /// <summary>
        /// Clones an existing body so that it inherits all the components the game expects. It then
        /// replaces the visual hierarchy and overwrites stats and settings field by field. The
        /// steps are ordered: renderers are collected before skins are built, and hurtboxes are
        /// created before ragdoll colliders are added, so that the capsules are not turned into
        /// hurtboxes.
        /// </summary>
        internal static void CreatePrefab()
        {
            // WaitForCompletion blocks until the asset is loaded, so the rest of the method can
            // use it synchronously during Awake.
            GameObject commandoPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Commando/CommandoBody.prefab").WaitForCompletion();
            // The final argument registers the clone as a networked prefab, which is required for
            // a body that clients spawn and sync.
            characterPrefab = PrefabAPI.InstantiateClone(commandoPrefab, "BulmaBody", true);
            characterPrefab.AddComponent<BulmaBehaviour>();
            // Gives the owning client authority over this object's network state, as a
            // player-controlled body needs.
            characterPrefab.GetComponent<NetworkIdentity>().localPlayerAuthority = true;
            // The Commando hierarchy's visual children are removed here; new objects named
            // ModelBase and AimOrigin are created below to replace them.
            Object.Destroy(characterPrefab.transform.Find("ModelBase").gameObject);
            Object.Destroy(characterPrefab.transform.Find("CameraPivot").gameObject);
            Object.Destroy(characterPrefab.transform.Find("AimOrigin").gameObject);

            GameObject model = Assets.MainAssetBundle.LoadAsset<GameObject>("bulma");
            // ModelBase sits 0.9 units below the body root and scales everything under it by 1.25.
            GameObject modelBase = new GameObject("ModelBase");
            modelBase.transform.parent = characterPrefab.transform;
            modelBase.transform.localPosition = new Vector3(0f, -0.9f, 0f);
            modelBase.transform.localRotation = Quaternion.identity;
            modelBase.transform.localScale = new Vector3(1.25f, 1.25f, 1.25f);
            GameObject aimOrigin = new GameObject("AimOrigin");
            aimOrigin.transform.parent = modelBase.transform;
            // Because it sits under the scaled ModelBase, the aim origin ends up 0.8125 × 1.25 =
            // 1.015625 above ModelBase, which is about 0.116 above the body root.
            aimOrigin.transform.localPosition = new Vector3(0f, 0.8125f, 0f);
            aimOrigin.transform.localRotation = Quaternion.identity;
            aimOrigin.transform.localScale = Vector3.one;

            // The model's root is zeroed under ModelBase, so ModelBase alone controls where the
            // model sits and how large it is.
            Transform armature = model.transform;
            armature.parent = modelBase.transform;
            armature.localPosition = Vector3.zero;
            armature.localScale = new Vector3(1f, 1f, 1f);
            armature.localRotation = Quaternion.identity;

            CharacterDirection characterDirection = characterPrefab.GetComponent<CharacterDirection>();

            characterDirection.moveVector = Vector3.zero;
            // CharacterDirection rotates ModelBase toward the movement direction; at 720 degrees
            // per second, a half-turn takes 0.25 seconds.
            characterDirection.targetTransform = modelBase.transform;
            characterDirection.overrideAnimatorForwardTransform = null;
            characterDirection.rootMotionAccumulator = null;
            // The animator is taken from anywhere under the model, not necessarily from its root
            // object.
            characterDirection.modelAnimator = model.GetComponentInChildren<Animator>();
            characterDirection.driveFromRootRotation = false;
            characterDirection.turnSpeed = 720f;

            CharacterBody bodyComponent = characterPrefab.GetComponent<CharacterBody>();
            bodyComponent.name = "BulmaBody";
            // These tokens must match the LanguageAPI entries added in RegisterCharacter, or the
            // UI shows the raw token text.
            bodyComponent.baseNameToken = "BULMA_NAME";
            bodyComponent.subtitleNameToken = "BULMA_SUBTITLE";

            // Assigning the flags replaces any flags inherited from the clone, leaving
            // ImmuneToExecutes as the only one.
            bodyComponent.bodyFlags = CharacterBody.BodyFlags.ImmuneToExecutes;
            bodyComponent.rootMotionInMainState = false;
            bodyComponent.mainRootSpeed = 0;
            // Each stat grows by its level value for every level above 1. At level 10, for
            // example, max health is 110 + 35 × 9 = 425, damage is 12 + 2.4 × 9 = 33.6 and regen
            // is 1 + 0.33 × 9 = 3.97.
            bodyComponent.baseMaxHealth = 110;
            bodyComponent.levelMaxHealth = 35;
            bodyComponent.baseRegen = 1f;
            bodyComponent.levelRegen = 0.33f;
            bodyComponent.baseMaxShield = 0;
            bodyComponent.levelMaxShield = 0;
            bodyComponent.baseMoveSpeed = 7;
            bodyComponent.levelMoveSpeed = 0;
            bodyComponent.baseAcceleration = 110;
            bodyComponent.baseJumpPower = 15;
            bodyComponent.levelJumpPower = 0;
            bodyComponent.baseDamage = 12;
            bodyComponent.levelDamage = 2.4f;
            bodyComponent.baseAttackSpeed = 1;
            bodyComponent.levelAttackSpeed = 0;
            // Crit is a percentage, so this is a 1% base crit chance that never grows with level.
            bodyComponent.baseCrit = 1;
            bodyComponent.levelCrit = 0;
            bodyComponent.baseArmor = 0;
            bodyComponent.levelArmor = 0;
            bodyComponent.baseJumpCount = 1;
            // Sprinting multiplies the base move speed of 7 by 1.45, giving 10.15.
            bodyComponent.sprintingSpeedMultiplier = 1.45f;
            bodyComponent.wasLucky = false;
            bodyComponent.hideCrosshair = false;
            bodyComponent.aimOriginTransform = aimOrigin.transform;
            bodyComponent.hullClassification = HullClassification.Human;
            // The body stores a Texture, so the texture is taken from the bundled sprite.
            bodyComponent.portraitIcon = Assets.MainAssetBundle.LoadAsset<Sprite>("portraitx128").texture;
            bodyComponent.isChampion = false;
            bodyComponent.currentVehicle = null;
            bodyComponent.skinIndex = 0U;
            bodyComponent.bodyColor = characterColor;

            CharacterMotor characterMotor = characterPrefab.GetComponent<CharacterMotor>();

            characterMotor.walkSpeedPenaltyCoefficient = 1f;
            characterMotor.characterDirection = characterDirection;
            characterMotor.muteWalkMotion = false;
            characterMotor.mass = 80f;
            characterMotor.airControl = 0.25f;
            characterMotor.disableAirControlUntilCollision = false;
            characterMotor.generateParametersOnAwake = true;

            InputBankTest inputBankTest = characterPrefab.GetComponent<InputBankTest>();

            inputBankTest.moveVector = Vector3.zero;

            // Instantiate makes a copy of the Commando camera parameters, so moving the camera to
            // 5.2 units behind the body does not change the shared Commando asset.
            CharacterCameraParams characterCameraParams = UnityEngine.Object.Instantiate<CharacterCameraParams>(commandoPrefab.GetComponent<CameraTargetParams>().cameraParams);
            characterCameraParams.data.idealLocalCameraPos = new Vector3(0f, 0f, -5.2f);

            CameraTargetParams cameraTargetParams = characterPrefab.GetComponent<CameraTargetParams>();

            cameraTargetParams.cameraParams = characterCameraParams;
            // No pivot transform is given here, because the cloned CameraPivot child was destroyed
            // above.
            cameraTargetParams.cameraPivotTransform = null;
            cameraTargetParams.recoil = Vector2.zero;
            cameraTargetParams.dontRaycastToPivot = false;

            ModelLocator modelLocator = characterPrefab.GetComponent<ModelLocator>();
            // Points the locator at the new armature and ModelBase instead of the destroyed
            // Commando model.
            modelLocator.modelTransform = armature;
            modelLocator.modelBaseTransform = modelBase.transform;
            modelLocator.dontReleaseModelOnDeath = false;
            modelLocator.autoUpdateModelTransform = true;
            modelLocator.dontDetatchFromParent = false;
            modelLocator.noCorpse = false;
            modelLocator.normalizeToFloor = false;
            modelLocator.preserveModel = false;

            CharacterModel characterModel = model.AddComponent<CharacterModel>();

            // Inactive renderers are included too, so parts that start hidden, such as the weapon
            // and skin variants, still get renderer info and join the skins.
            SkinnedMeshRenderer[] renderers = model.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            List<CharacterModel.RendererInfo> rendererInfos = new List<CharacterModel.RendererInfo>();
            for(int i = 0; i < renderers.Length; i++)
            {
                // Any renderer whose name contains "car" is left out of the base renderer infos;
                // the car's material is set separately near the end of this method.
                if(!renderers[i].name.Contains("car"))
                {
                    rendererInfos.Add(
                        new CharacterModel.RendererInfo
                        {
                            renderer = renderers[i],
                            defaultMaterial = renderers[i].name.Contains("Outline") ? renderers[i].material : Utils.InstantiateMaterial(renderers[i].material.mainTexture),
                            defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                            ignoreOverlays = false
                        });
                }
            }
            CharacterModel.RendererInfo[] baseRendererInfos = rendererInfos.ToArray();
            characterModel.body = bodyComponent;
            characterModel.baseRendererInfos = baseRendererInfos;
            characterModel.autoPopulateLightInfos = true;
            characterModel.invisibilityCount = 0;
            characterModel.temporaryOverlays = new List<TemporaryOverlay>();
            // Requires the model to have at least one skinned mesh renderer; with none, indexing
            // element 0 throws.
            characterModel.mainSkinnedMeshRenderer = renderers[0];

            ModelSkinController modelSkinController = model.AddComponent<ModelSkinController>();

            // The skin name tokens are registered before the skin definitions that display them
            // are created.
            LanguageAPI.Add("BULMABODY_DEFAULT_SKIN_NAME", "Youth");
            LanguageAPI.Add("BULMABODY_SKIN01_NAME", "Young");
            LanguageAPI.Add("BULMABODY_SKIN02_NAME", "Bunny");

            // All three skins receive the same renderers, model and base renderer infos; the
            // integer argument to Utils.CreateNewSkinDefInfo is the only input, besides the name
            // token, that differs among them.
            SkinDef skinDef = LoadoutAPI.CreateNewSkinDef(Utils.CreateNewSkinDefInfo(renderers, model, "BULMABODY_DEFAULT_SKIN_NAME", 0, baseRendererInfos));
            SkinDef skinDef2 = LoadoutAPI.CreateNewSkinDef(Utils.CreateNewSkinDefInfo(renderers, model, "BULMABODY_SKIN01_NAME", 1, baseRendererInfos));
            SkinDef skinDef3 = LoadoutAPI.CreateNewSkinDef(Utils.CreateNewSkinDefInfo(renderers, model, "BULMABODY_SKIN02_NAME", 2, baseRendererInfos));

            // The array order is the skin index: index 0 ("Youth") is the default skin, matching
            // the skinIndex of 0 set on the body.
            modelSkinController.skins = new SkinDef[3] { skinDef, skinDef2, skinDef3 };

            HealthComponent healthComponent = characterPrefab.GetComponent<HealthComponent>();

            // Starts the prefab at the base max health of 110.
            healthComponent.health = bodyComponent.baseMaxHealth;
            healthComponent.shield = 0f;
            healthComponent.barrier = 0f;
            healthComponent.magnetiCharge = 0f;
            healthComponent.body = null;
            healthComponent.dontShowHealthbar = false;
            healthComponent.globalDeathEventChanceCoefficient = 1f;

            characterPrefab.GetComponent<Interactor>().maxInteractionDistance = 3f;
            characterPrefab.GetComponent<InteractionDriver>().highlightInteractor = true;

            SfxLocator sfxLocator = characterPrefab.GetComponent<SfxLocator>();

            sfxLocator.deathSound = "Play_ui_player_death";
            // Empty strings leave those sound events without any sound.
            sfxLocator.barkSound = "";
            sfxLocator.openSound = "";
            sfxLocator.landingSound = "Play_char_land";
            sfxLocator.fallDamageSound = "Play_char_land_fall_damage";
            sfxLocator.aliveLoopStart = "";
            sfxLocator.aliveLoopStop = "";
            
            characterPrefab.GetComponent<Rigidbody>().mass = 100f;

            // Every collider present on the model at this point becomes a hurtbox on the
            // entityPrecise layer. Each loop pass overwrites mainHurtBox, so the last collider
            // visited becomes the main hurtbox. The ragdoll capsules added below come later, so
            // they are not included.
            HurtBoxGroup hurtBoxGroup = model.AddComponent<HurtBoxGroup>();
            List<HurtBox> hurtBoxes = new List<HurtBox>();
            foreach(Collider collider in model.GetComponentsInChildren<Collider>())
            {
                HurtBox hurtBox = collider.gameObject.AddComponent<HurtBox>();
                hurtBox.gameObject.layer = LayerIndex.entityPrecise.intVal;
                hurtBox.healthComponent = healthComponent;
                hurtBox.isBullseye = true;
                hurtBox.damageModifier = HurtBox.DamageModifier.Normal;
                hurtBox.hurtBoxGroup = hurtBoxGroup;
                hurtBox.indexInGroup = 0;
                hurtBoxGroup.mainHurtBox = hurtBox;
                hurtBoxGroup.bullseyeCount = 1;
                hurtBoxes.Add(hurtBox);
            }

            hurtBoxGroup.hurtBoxes = hurtBoxes.ToArray();
            PhysicMaterial ragdollMaterial = Addressables.LoadAssetAsync<PhysicMaterial>("RoR2/Base/Common/physmatRagdoll.physicMaterial").WaitForCompletion();
            List<Transform> bonesList = new List<Transform>();
            // Only bones with exactly these names get ragdoll physics; any other bone stays
            // attached to its parent and moves with it.
            List<string> allowedBonesList = new List<string>
            {
                "mixamorig:Hips",
                "mixamorig:Spine",
                "mixamorig:Spine1",
                "mixamorig:Spine2",
                "mixamorig:LeftShoulder",
                "mixamorig:LeftArm",
                "mixamorig:LeftForeArm",
                "mixamorig:LeftHand",
                "mixamorig:Neck",
                "mixamorig:Head",
                "bunny_ears_root",
                "hairRoot",
                "mixamorig:RightShoulder",
                "mixamorig:RightArm",
                "mixamorig:RightForeArm",
                "mixamorig:RightHand",
                "mixamorig:LeftUpLeg",
                "mixamorig:LeftLeg",
                "mixamorig:LeftFoot",
                "mixamorig:RightUpLeg",
                "mixamorig:RightLeg",
                "mixamorig:RightFoot"
            };
            // Unity returns children after their parents here, so a bone's parent has already
            // received its Rigidbody when the joint check runs. For example, Spine finds the
            // Rigidbody that Hips got earlier and joins to it.
            foreach(Transform bone in model.GetComponentsInChildren<Transform>(true))
            {
                string name = bone.name;
                if(allowedBonesList.Contains(name))
                {
                    bonesList.Add(bone);
                    GameObject boneObject = bone.gameObject;
                    boneObject.layer = LayerIndex.ragdoll.intVal;
                    // A Rigidbody is added only when the bone lacks one, so bones that already
                    // have one keep their existing settings.
                    if(!boneObject.GetComponent<Rigidbody>())
                    {
                        boneObject.AddComponent<Rigidbody>();
                    }

                    // Every ragdoll bone gets the same capsule, with radius 0.04 and height 0.45,
                    // whatever the bone's size.
                    CapsuleCollider capsuleCollider = boneObject.AddComponent<CapsuleCollider>();
                    capsuleCollider.radius = 0.04f;
                    capsuleCollider.height = 0.45f;
                    capsuleCollider.material = ragdollMaterial;
                    capsuleCollider.sharedMaterial = ragdollMaterial;
                    Rigidbody parentBody = bone.parent.GetComponent<Rigidbody>();
                    // A bone whose parent has no Rigidbody gets no joint, so it becomes the free
                    // root of its chain when the ragdoll activates.
                    if(parentBody)
                    {
                        CharacterJoint characterJoint = boneObject.AddComponent<CharacterJoint>();
                        characterJoint.autoConfigureConnectedAnchor = true;
                        characterJoint.enablePreprocessing = true;
                        characterJoint.connectedBody = parentBody;
                    }
                }
            }

            RagdollController ragdollController = model.AddComponent<RagdollController>();
            ragdollController.bones = bonesList.ToArray();
            // Each FindChild below needs the named child to exist in the model's ChildLocator; a
            // missing name returns null, and accessing gameObject on it then throws.
            ChildLocator childLocator = model.GetComponent<ChildLocator>();

            // The weapon models, the alternate skin parts and their outlines all start hidden.
            childLocator.FindChild("rpg").gameObject.SetActive(false);
            childLocator.FindChild("rpgOutline").gameObject.SetActive(false);
            childLocator.FindChild("rocket").gameObject.SetActive(false);
            childLocator.FindChild("rocketOutline").gameObject.SetActive(false);
            childLocator.FindChild("blaster").gameObject.SetActive(false);
            childLocator.FindChild("blasterOutline").gameObject.SetActive(false);
            childLocator.FindChild("young").gameObject.SetActive(false);
            childLocator.FindChild("youngOutline").gameObject.SetActive(false);
            childLocator.FindChild("bunny").gameObject.SetActive(false);
            childLocator.FindChild("bunnyOutline").gameObject.SetActive(false);
            // The car stays hidden, but the reference is kept, because the sparks, the material
            // and the hitbox setup below use it.
            Transform car = childLocator.FindChild("car");
            car.gameObject.SetActive(false);
            Transform exhaustMuzzle = childLocator.FindChild("exhaustMuzzle");
            // Takes the second particle renderer found under the Geyser prefab, so that prefab
            // must have at least two. The copy is spawned at the exhaust muzzle's world position.
            GameObject exhaust = Object.Instantiate<GameObject>(Prefabs.Load<GameObject>("RoR2/Base/Common/Props/Geyser.prefab").GetComponentsInChildren<ParticleSystemRenderer>()[1].gameObject,
                exhaustMuzzle.position, Quaternion.identity);
            ParticleSystemRenderer exhaustRenderer = exhaust.GetComponent<ParticleSystemRenderer>();
            exhaustRenderer.material = Prefabs.Load<Material>("RoR2/Base/Common/VFX/matDustDirectionalDark.mat");
            exhaustRenderer.alignment = ParticleSystemRenderSpace.View;
            // After parenting, the local transform is overwritten. The y scale of 0.0047 flattens
            // the effect, and the 270-degree roll around the forward axis reorients it.
            exhaust.transform.parent = exhaustMuzzle;
            exhaust.transform.localPosition = new Vector3(0.15f, 0.2f, 0.15f);
            exhaust.transform.localRotation = Quaternion.Euler(Vector3.forward * 270f);
            exhaust.transform.localScale = new Vector3(0.15f, 0.0047f, 0.15f);
            // MainModule is a struct that writes through to its particle system, so changing this
            // local copy still speeds the simulation up by 1.2×.
            ParticleSystem.MainModule main = exhaust.GetComponent<ParticleSystem>().main;
            main.simulationSpeed = 1.2f;
            // The spark effect is taken from the left particle system of the Toolbot model's
            // SkateSparks component.
            GameObject sparksPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Toolbot/ToolbotBody.prefab").WaitForCompletion().GetComponent<ModelLocator>().modelTransform.GetComponent<SkateSparks>().leftParticleSystem.gameObject;
            for(int j = 0; j < 4; j++)
            {
                // Four copies are made. Each is a purely visual child of the model, cloned without
                // network registration.
                GameObject sparks = PrefabAPI.InstantiateClone(sparksPrefab, "TankSprintSparks", false);
                sparks.transform.SetParent(model.transform);
                switch(j)
                {
                    case 1:
                        sparks.transform.localPosition = new Vector3(0f, 0f, 0f);
                        break;
                    case 2:
                        sparks.transform.localPosition = new Vector3(0f, 0f, 0f);
                        break;
                    case 3:
                        sparks.transform.localPosition = new Vector3(0f, 0f, 0f);
                        break;
                    case 4:
                        sparks.transform.localPosition = new Vector3(0f, 0f, 0f);
                        break;
                }
                // Each pass adds another SkateSparks to the car object, tied to that pass's spark
                // copy. Emission starts at a stress of 4, the stress scale tops out at 16 and
                // emission is capped at 400.
                SkateSparks skateSparks = car.gameObject.AddComponent<SkateSparks>();
                skateSparks.maxStress = 16f;
                skateSparks.minStressForEmission = 4f;
                skateSparks.overspeedStressCoefficient = 40f;
                skateSparks.accelerationStressCoefficient = 8f;
                skateSparks.perpendicularTravelStressCoefficient = 22f;
                skateSparks.maxEmissionRate = 400f;
                skateSparks.landingStress = 4;
                skateSparks.leftParticleSystem = sparks.GetComponent<ParticleSystem>();
            }
            // A hitbox named "Car", 2 × 2.5 × 3 in size, is raised 0.8 units above the model
            // origin.
            var hitbox = Utils.CreateHitbox("Car", model.transform, new Vector3(2f, 2.5f, 3f));
            hitbox.transform.localPosition = Vector3.up * 0.8f;
            SkinnedMeshRenderer skinnedMeshRenderer = childLocator.FindChild("car").GetComponentInChildren<SkinnedMeshRenderer>();
            // The car renderers were skipped in the renderer info loop, so the car's material is
            // rebuilt here from its own texture.
            skinnedMeshRenderer.material = Utils.InstantiateMaterial(skinnedMeshRenderer.material.mainTexture);

            KinematicCharacterController.KinematicCharacterMotor kinematicCharacterMotor = characterPrefab.GetComponent<KinematicCharacterController.KinematicCharacterMotor>();

            // Makes the kinematic motor report its movement to this body's CharacterMotor.
            kinematicCharacterMotor.CharacterController = characterMotor;

            FootstepHandler footstepHandler = model.AddComponent<FootstepHandler>();

            footstepHandler.baseFootstepString = "Play_player_footstep";
            footstepHandler.sprintFootstepOverrideString = "";
            footstepHandler.enableFootstepDust = true;
            // Footstep dust uses the game's generic dust prefab, loaded synchronously.
            footstepHandler.footstepDustPrefab = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Common/VFX/GenericFootstepDust.prefab").WaitForCompletion();

            EntityStateMachine entityStateMachine = bodyComponent.GetComponent<EntityStateMachine>();

            // GetComponent returns the first EntityStateMachine on the body. The same machine is
            // used as the death state machine below, so death replaces the main state.
            entityStateMachine.mainStateType = new SerializableEntityStateType(typeof(CharacterMain));

            CharacterDeathBehavior characterDeathBehavior = characterPrefab.GetComponent<CharacterDeathBehavior>();
            characterDeathBehavior.deathStateMachine = characterPrefab.GetComponent<EntityStateMachine>();
            characterDeathBehavior.deathState = new SerializableEntityStateType(typeof(DeathState));

            NetworkStateMachine networkStateMachine = bodyComponent.GetComponent<NetworkStateMachine>();
            // Every entity state machine on the body is handed to the network state machine, so
            // all of them are synced, including those named "Weapon" and "Slide" that the skills
            // use.
            networkStateMachine.stateMachines = bodyComponent.GetComponents<EntityStateMachine>();

            // Registers the finished body with the content system; until this call, the game does
            // not know about the body.
            ContentAddition.AddBody(characterPrefab);
        }
        /// <summary>
        /// Registers the survivor's text tokens and survivor definition, then builds the skills.
        /// Last, it clones an AI master that uses the new body, for cases where the game spawns it
        /// as a monster.
        /// </summary>
        private void RegisterCharacter()
        {
            string description = "<style=cSub>\r\n\r\n< ! > " + Environment.NewLine
                + "<style=cSub>\r\n\r\n< ! > " + Environment.NewLine
                + "<style=cSub>\r\n\r\n< ! > " + Environment.NewLine
                + "<style=cSub>\r\n\r\n< ! > ";

            string outro = "..and so she went to find a place with room service.";
            string failure = "..and so she went to find where the others went off to.";

            LanguageAPI.Add("BULMA_NAME", "Bulma");
            LanguageAPI.Add("BULMA_DESCRIPTION", description);
            LanguageAPI.Add("BULMA_SUBTITLE", "");
            LanguageAPI.Add("BULMA_OUTRO", outro);
            LanguageAPI.Add("BULMA_FAIL", failure);

            // A null unlockableDef makes the survivor selectable without any unlock.
            SurvivorDef survivorDef = ScriptableObject.CreateInstance<SurvivorDef>();

            survivorDef.cachedName = "BULMA_NAME";
            survivorDef.unlockableDef = null;
            survivorDef.descriptionToken = "BULMA_DESCRIPTION";
            survivorDef.primaryColor = characterColor;
            survivorDef.bodyPrefab = characterPrefab;
            // The lobby display model is built from ModelBase, so it carries the same scale and
            // model as the body.
            survivorDef.displayPrefab = Utils.NewDisplayModel(characterPrefab.GetComponent<ModelLocator>().modelBaseTransform.gameObject, "BulmaDisplay");
            survivorDef.outroFlavorToken = "BULMA_OUTRO";
            survivorDef.desiredSortPosition = 15f;
            survivorDef.mainEndingEscapeFailureFlavorToken = "BULMA_FAIL";
            ContentAddition.AddSurvivorDef(survivorDef);

            // SkillSetup runs after AddSurvivorDef but changes the same prefab object that the
            // definition references, so the new skills still apply to the registered survivor.
            SkillSetup();

            // Cloned from the Commando AI master with network registration, then pointed at this
            // body, so the AI logic is reused unchanged.
            GameObject characterMaster = PrefabAPI.InstantiateClone(Prefabs.Load<GameObject>("RoR2/Base/Commando/CommandoMonsterMaster.prefab"), "BulmaMaster", true);
            ContentAddition.AddMaster(characterMaster);
            CharacterMaster master = characterMaster.GetComponent<CharacterMaster>();
            master.bodyPrefab = characterPrefab;

        }
        /// <summary>
        /// Registers every state type named by the skill definitions and by the body's main and
        /// death states; skill activation refers to these types.
        /// </summary>
        private void RegisterStates()
        {
            ContentAddition.AddEntityState<Primary>(out _);
            ContentAddition.AddEntityState<PrimaryRPG>(out _);
            ContentAddition.AddEntityState<PrimaryHonk>(out _);
            ContentAddition.AddEntityState<SecondaryCast>(out _);
            ContentAddition.AddEntityState<Secondary>(out _);
            ContentAddition.AddEntityState<Utility>(out _);
            ContentAddition.AddEntityState<SpecialCast>(out _);
            ContentAddition.AddEntityState<Special>(out _);
            ContentAddition.AddEntityState<BulmaBaseState>(out _);
            ContentAddition.AddEntityState<CharacterMain>(out _);
            ContentAddition.AddEntityState<CapsuleThrowState>(out _);
            ContentAddition.AddEntityState<DeathState>(out _);
        }
        private void SkillSetup()
        {
            // DestroyImmediate removes the cloned skill components at once. With Destroy they
            // would remain until the end of the frame, and would still be found alongside the new
            // slots added right after.
            GenericSkill[] components = characterPrefab.GetComponentsInChildren<GenericSkill>();
            for(int i = 0; i < components.Length; i++)
                Object.DestroyImmediate(components[i]);
            PassiveSetup();
            PrimarySetup();
            SecondarySetup();
            UtilitySetup();
            SpecialSetup();
        }
        /// <summary>
        /// Fills the passive slot that SkillLocator already holds; this adds no GenericSkill and
        /// uses no state.
        /// </summary>
        private void PassiveSetup()
        {
            SkillLocator skillLocator = characterPrefab.GetComponent<SkillLocator>();

            LanguageAPI.Add("BULMA_PASSIVE_NAME", "DragonBalls");
            LanguageAPI.Add("BULMA_PASSIVE_DESCRIPTION", "Dragonballs randomly drop from enemies. Collecting all 7 grants you a <style=cIsDamage>permanent</style> stat buff. After you get a buff for each stat, you start getting random stat buffs.");

            skillLocator.passiveSkill.enabled = true;
            skillLocator.passiveSkill.skillNameToken = "BULMA_PASSIVE_NAME";
            skillLocator.passiveSkill.skillDescriptionToken = "BULMA_PASSIVE_DESCRIPTION";
            skillLocator.passiveSkill.icon = Assets.MainAssetBundle.LoadAsset<Sprite>("passive");
        }
        /// <summary>
        /// Builds the primary slot, and also two skill definitions that other states swap in: the
        /// rocket launcher for Special and the horn for Utility.
        /// </summary>
        private void PrimarySetup()
        {
            SkillLocator skillLocator = characterPrefab.GetComponent<SkillLocator>();

            LanguageAPI.Add("BULMA_M1", "Machine Gun");
            LanguageAPI.Add("BULMA_M1_DESCRIPTION", "Rapid-fire for <style=cIsDamage>30% damage</style>.");

            BulmaSkillDef bulmaSkillDef = ScriptableObject.CreateInstance<BulmaSkillDef>();
            bulmaSkillDef.activationState = new SerializableEntityStateType(typeof(Primary));
            bulmaSkillDef.activationStateMachineName = "Weapon";
            // The primary holds 50 shots. Its 2-second cooldown starts only after the firing state
            // ends, and a recharge adds 120 stock, more than the 50 cap, so one recharge refills
            // it completely.
            bulmaSkillDef.baseMaxStock = 50;
            bulmaSkillDef.baseRechargeInterval = 2f;
            bulmaSkillDef.beginSkillCooldownOnSkillEnd = true;
            bulmaSkillDef.canceledFromSprinting = false;
            bulmaSkillDef.fullRestockOnAssign = true;
            bulmaSkillDef.interruptPriority = InterruptPriority.Any;
            bulmaSkillDef.isCombatSkill = true;
            bulmaSkillDef.mustKeyPress = false;
            bulmaSkillDef.cancelSprintingOnActivation = true;
            bulmaSkillDef.rechargeStock = 120;
            bulmaSkillDef.requiredStock = 1;
            bulmaSkillDef.stockToConsume = 1;
            bulmaSkillDef.icon = Assets.MainAssetBundle.LoadAsset<Sprite>("smgIcon");
            bulmaSkillDef.skillDescriptionToken = "BULMA_M1_DESCRIPTION";
            bulmaSkillDef.skillName = "BULMA_M1";
            bulmaSkillDef.skillNameToken = "BULMA_M1";
            ContentAddition.AddSkillDef(bulmaSkillDef);

            skillLocator.primary = Utils.NewGenericSkill(characterPrefab, bulmaSkillDef);

            LanguageAPI.Add("BULMA_M1_RPG", "Rocket Launcher");
            LanguageAPI.Add("BULMA_M1_RPG_DESCRIPTION", "Fire a fast missile that explodes on contact for <style=cIsDamage>800% damage</style>.");

            // This definition is not placed in a slot; it is stored on Special.primaryOverride for
            // that state to use.
            bulmaSkillDef = ScriptableObject.CreateInstance<BulmaSkillDef>();
            bulmaSkillDef.activationState = new SerializableEntityStateType(typeof(PrimaryRPG));
            bulmaSkillDef.activationStateMachineName = "Weapon";
            // No recharge interval and no recharge stock mean the 4 shots never regenerate; only
            // fullRestockOnAssign fills them, and it does so each time the definition is assigned.
            bulmaSkillDef.baseMaxStock = 4;
            bulmaSkillDef.baseRechargeInterval = 0f;
            bulmaSkillDef.beginSkillCooldownOnSkillEnd = true;
            bulmaSkillDef.canceledFromSprinting = false;
            bulmaSkillDef.fullRestockOnAssign = true;
            bulmaSkillDef.interruptPriority = InterruptPriority.Any;
            bulmaSkillDef.isCombatSkill = true;
            bulmaSkillDef.mustKeyPress = false;
            bulmaSkillDef.cancelSprintingOnActivation = true;
            bulmaSkillDef.rechargeStock = 0;
            bulmaSkillDef.requiredStock = 1;
            bulmaSkillDef.stockToConsume = 1;
            bulmaSkillDef.icon = Assets.MainAssetBundle.LoadAsset<Sprite>("rpgFireIcon");
            bulmaSkillDef.skillDescriptionToken = "BULMA_M1_RPG_DESCRIPTION";
            bulmaSkillDef.skillName = "BULMA_M1_RPG";
            bulmaSkillDef.skillNameToken = "BULMA_M1_RPG";
            Special.primaryOverride = bulmaSkillDef;

            LanguageAPI.Add("BULMA_M1_HONK", "HONK");
            LanguageAPI.Add("BULMA_M1_HONK_DESCRIPTION", "Honk.");

            // Runs on the "Slide" machine rather than "Weapon" and needs and consumes no stock, so
            // it can fire at any time and does not cancel sprinting; it is stored on
            // Utility.primaryOverride.
            bulmaSkillDef = ScriptableObject.CreateInstance<BulmaSkillDef>();
            bulmaSkillDef.activationState = new SerializableEntityStateType(typeof(PrimaryHonk));
            bulmaSkillDef.activationStateMachineName = "Slide";
            bulmaSkillDef.baseMaxStock = 0;
            bulmaSkillDef.baseRechargeInterval = 0f;
            bulmaSkillDef.beginSkillCooldownOnSkillEnd = true;
            bulmaSkillDef.canceledFromSprinting = false;
            bulmaSkillDef.fullRestockOnAssign = true;
            bulmaSkillDef.interruptPriority = InterruptPriority.Any;
            bulmaSkillDef.isCombatSkill = true;
            bulmaSkillDef.mustKeyPress = false;
            bulmaSkillDef.cancelSprintingOnActivation = false;
            bulmaSkillDef.rechargeStock = 0;
            bulmaSkillDef.requiredStock = 0;
            bulmaSkillDef.stockToConsume = 0;
            bulmaSkillDef.icon = Assets.MainAssetBundle.LoadAsset<Sprite>("honkIcon");
            bulmaSkillDef.skillDescriptionToken = "BULMA_M1_HONK_DESCRIPTION";
            bulmaSkillDef.skillName = "BULMA_M1_HONK";
            bulmaSkillDef.skillNameToken = "BULMA_M1_HONK";
            Utility.primaryOverride = bulmaSkillDef;
        }
        /// <summary>
        /// Secondary slot: one charge with a 5-second cooldown that starts when the charging state
        /// ends. mustKeyPress requires a fresh press for each use, so holding the button does not
        /// refire.
        /// </summary>
        private void SecondarySetup()
        {
            SkillLocator skillLocator = characterPrefab.GetComponent<SkillLocator>();

            LanguageAPI.Add("BULMA_M2", "Ray Gun");
            LanguageAPI.Add("BULMA_M2_DESCRIPTION", "Charge a red beam of energy for <style=cIsDamage>650% damage</style>.");

            BulmaSkillDef bulmaSkillDef = ScriptableObject.CreateInstance<BulmaSkillDef>();
            bulmaSkillDef.activationState = new SerializableEntityStateType(typeof(SecondaryCast));
            bulmaSkillDef.activationStateMachineName = "Weapon";
            bulmaSkillDef.baseMaxStock = 1;
            bulmaSkillDef.baseRechargeInterval = 5f;
            bulmaSkillDef.beginSkillCooldownOnSkillEnd = true;
            bulmaSkillDef.canceledFromSprinting = false;
            bulmaSkillDef.fullRestockOnAssign = false;
            // Skill priority lets only states of a higher priority interrupt the charge, unlike
            // the primary's Any.
            bulmaSkillDef.interruptPriority = InterruptPriority.Skill;
            bulmaSkillDef.isCombatSkill = true;
            bulmaSkillDef.mustKeyPress = true;
            bulmaSkillDef.cancelSprintingOnActivation = true;
            bulmaSkillDef.rechargeStock = 1;
            bulmaSkillDef.requiredStock = 1;
            bulmaSkillDef.stockToConsume = 1;
            bulmaSkillDef.icon = Assets.MainAssetBundle.LoadAsset<Sprite>("beamIcon");
            bulmaSkillDef.skillDescriptionToken = "BULMA_M2_DESCRIPTION";
            bulmaSkillDef.skillName = "BULMA_M2";
            bulmaSkillDef.skillNameToken = "BULMA_M2";
            ContentAddition.AddSkillDef(bulmaSkillDef);

            skillLocator.secondary = Utils.NewGenericSkill(characterPrefab, bulmaSkillDef);

        }
        /// <summary>
        /// Utility slot: starts CapsuleThrowState on the "Weapon" machine, with one charge and a
        /// 5-second cooldown.
        /// </summary>
        private void UtilitySetup()
        {
            SkillLocator skillLocator = characterPrefab.GetComponent<SkillLocator>();

            LanguageAPI.Add("BULMA_UTIL", "Capsule: Renault 5 Turbo");
            LanguageAPI.Add("BULMA_UTIL_DESCRIPTION", "Activate a capsule to grant you a speedy car. The car has <style=cIsHealth>50%</style> of your max <style=cIsHealth>HP</style>. It deactives after it's health is dropped to or below 0, or after reactivating this ability.");

            BulmaSkillDef bulmaSkillDef = ScriptableObject.CreateInstance<BulmaSkillDef>();
            bulmaSkillDef.activationState = new SerializableEntityStateType(typeof(CapsuleThrowState));
            bulmaSkillDef.activationStateMachineName = "Weapon";
            bulmaSkillDef.baseMaxStock = 1;
            bulmaSkillDef.baseRechargeInterval = 5f;
            bulmaSkillDef.beginSkillCooldownOnSkillEnd = true;
            bulmaSkillDef.canceledFromSprinting = false;
            bulmaSkillDef.fullRestockOnAssign = false;
            bulmaSkillDef.interruptPriority = InterruptPriority.Skill;
            // Not marked as a combat skill, so using it does not count the survivor as being in
            // combat.
            bulmaSkillDef.isCombatSkill = false;
            bulmaSkillDef.mustKeyPress = true;
            bulmaSkillDef.cancelSprintingOnActivation = false;
            bulmaSkillDef.rechargeStock = 1;
            bulmaSkillDef.requiredStock = 1;
            bulmaSkillDef.stockToConsume = 1;
            bulmaSkillDef.icon = Assets.MainAssetBundle.LoadAsset<Sprite>("carIcon");
            bulmaSkillDef.skillDescriptionToken = "BULMA_UTIL_DESCRIPTION";
            bulmaSkillDef.skillName = "BULMA_UTIL";
            bulmaSkillDef.skillNameToken = "BULMA_UTIL";
            ContentAddition.AddSkillDef(bulmaSkillDef);

            skillLocator.utility = Utils.NewGenericSkill(characterPrefab, bulmaSkillDef);

        }
        /// <summary>
        /// Special slot: SpecialCast runs on the "Slide" machine, so it does not block or get
        /// blocked by the Weapon-machine skills; it has one charge and a 12-second cooldown.
        /// </summary>
        private void SpecialSetup()
        {
            SkillLocator skillLocator = characterPrefab.GetComponent<SkillLocator>();

            LanguageAPI.Add("BULMA_SPEC", "Capsule: Rocket Launcher");
            LanguageAPI.Add("BULMA_SPEC_DESCRIPTION", "Activate a capsule to grant you a powerful <style=cIsDamage>Rocket Launcher</style>. It has <style=cIsUtility>4</style> missiles.");

            BulmaSkillDef bulmaSkillDef = ScriptableObject.CreateInstance<BulmaSkillDef>();
            bulmaSkillDef.activationState = new SerializableEntityStateType(typeof(SpecialCast));
            bulmaSkillDef.activationStateMachineName = "Slide";
            bulmaSkillDef.baseMaxStock = 1;
            bulmaSkillDef.baseRechargeInterval = 12f;
            bulmaSkillDef.beginSkillCooldownOnSkillEnd = true;
            bulmaSkillDef.canceledFromSprinting = false;
            bulmaSkillDef.fullRestockOnAssign = false;
            bulmaSkillDef.interruptPriority = InterruptPriority.Any;
            bulmaSkillDef.isCombatSkill = false;
            bulmaSkillDef.mustKeyPress = true;
            bulmaSkillDef.cancelSprintingOnActivation = false;
            bulmaSkillDef.rechargeStock = 1;
            bulmaSkillDef.requiredStock = 1;
            bulmaSkillDef.stockToConsume = 1;
            bulmaSkillDef.icon = Assets.MainAssetBundle.LoadAsset<Sprite>("rpgIcon");
            bulmaSkillDef.skillDescriptionToken = "BULMA_SPEC_DESCRIPTION";
            bulmaSkillDef.skillName = "BULMA_SPEC";
            bulmaSkillDef.skillNameToken = "BULMA_SPEC";
            ContentAddition.AddSkillDef(bulmaSkillDef);

            skillLocator.special = Utils.NewGenericSkill(characterPrefab, bulmaSkillDef);

        }
    }
}
