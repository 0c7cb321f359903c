// Stand-in host: the game's addressable assets. Each path is built once; the paths whose
// structure the plug-in relies on are built with just that structure, any other path is a blank
// asset named after its file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EntityStates;
using KinematicCharacterController;
using RoR2;
using RoR2.Projectile;
using RoR2.UI;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace StandIn
{
    public static class Placeholders
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        public static Object Get(string path, Type type)
        {
            if (cache.TryGetValue(path, out Object asset)) return asset;
            string name = Path.GetFileNameWithoutExtension(path);
            // Every path yields an asset here: a path not listed in Build gives a blank prefab, or
            // a new instance of the requested type. Addressables instead fails to load a key it
            // does not know.
            asset = Build(name) ?? (type == typeof(GameObject) ? Prefab(name) : (Object)Activator.CreateInstance(type, true));
            asset.name = name;
            return cache[path] = asset;
        }

        /// <summary>A stand-in type by its simple name, for the asset bundle's text form.</summary>
        public static Type FindType(string name) =>
            typeof(Placeholders).Assembly.GetTypes().First(t => t.Name == name && (t.Namespace == null || t.Namespace == "UnityEngine" || t.Namespace == "RoR2"));

        static GameObject Prefab(string name, params Type[] components)
        {
            var go = new GameObject(name) { prefab = true };
            foreach (Type type in components) go.AddComponent(type);
            return go;
        }

        static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            foreach (Type type in components) go.AddComponent(type);
            return go;
        }

        static readonly Type[] Particles = { typeof(ParticleSystem), typeof(ParticleSystemRenderer) };

        /// <summary>
        /// These prefabs carry only the components and children listed under each name. Code that
        /// looks on the game's asset for anything else finds nothing on these.
        /// </summary>
        static GameObject Build(string name)
        {
            GameObject root;
            switch (name)
            {
                case "CommandoBody":
                    root = Prefab(name, typeof(NetworkIdentity), typeof(CharacterBody), typeof(CharacterDirection), typeof(CharacterMotor),
                        typeof(InputBankTest), typeof(CameraTargetParams), typeof(ModelLocator), typeof(HealthComponent), typeof(Interactor),
                        typeof(InteractionDriver), typeof(SfxLocator), typeof(Rigidbody), typeof(KinematicCharacterMotor), typeof(CharacterDeathBehavior),
                        typeof(NetworkStateMachine), typeof(SkillLocator));
                    root.GetComponent<CameraTargetParams>().cameraParams = ScriptableObject.CreateInstance<CharacterCameraParams>();
                    EntityStateMachine body = Machine(root, "Body", typeof(SpawnState), typeof(GenericCharacterMain));
                    Machine(root, "Weapon", typeof(Idle), typeof(Idle));
                    Machine(root, "Slide", typeof(Idle), typeof(Idle));
                    root.GetComponent<CharacterDeathBehavior>().deathStateMachine = body;
                    root.GetComponent<CharacterDeathBehavior>().deathState = new SerializableEntityStateType(typeof(EntityStates.Commando.DeathState));
                    var skills = root.GetComponent<SkillLocator>();
                    skills.primary = root.AddComponent<GenericSkill>();
                    skills.secondary = root.AddComponent<GenericSkill>();
                    skills.utility = root.AddComponent<GenericSkill>();
                    skills.special = root.AddComponent<GenericSkill>();
                    Child(root, "ModelBase");
                    Child(root, "CameraPivot");
                    Child(root, "AimOrigin");
                    return root;
                case "CommandoMonsterMaster":
                    return Prefab(name, typeof(CharacterMaster), typeof(Inventory));
                case "TracerGolem":
                    root = Prefab(name, typeof(EffectComponent), typeof(Tracer));
                    Child(root, "Particles", Particles);
                    root.GetComponent<Tracer>().beamObject = Child(root, "Beam");
                    return root;
                case "BearProc":
                    root = Prefab(name, typeof(EffectComponent));
                    Child(root, "Fluff", Particles);
                    Child(Child(root, "TextCamScaler"), "Text", typeof(TMPro.TextMeshPro), typeof(LanguageTextMeshController));
                    return root;
                case "ChargeGolem":
                    root = Prefab(name, typeof(ScaleParticleSystemDuration));
                    Child(root, "Glow", Particles);
                    Child(root, "Sparks", Particles).SetActive(false);
                    return root;
                case "LaserTitan":
                    root = Prefab(name, typeof(ChildLocator));
                    Child(root, "LaserStart", Particles);
                    Child(root, "Flare", Particles);
                    Child(root, "Glow", Particles);
                    Child(root, "LaserEnd", typeof(ShakeEmitter));
                    return root;
                case "OmniExplosionVFXLemurianBruiserFireballImpact":
                    root = Prefab(name, typeof(EffectComponent), typeof(OmniEffect));
                    Child(root, "Hitspark", Particles);
                    Child(root, "AreaIndicatorRing", Particles);
                    Child(root, "Unscaled Flames", Particles).SetActive(false);
                    return root;
                case "LemurianBigFireball":
                    return Prefab(name, typeof(NetworkIdentity), typeof(ProjectileController), typeof(ProjectileImpactExplosion), typeof(SphereCollider));
                case "ImpactToolbotDash":
                    root = Prefab(name, typeof(EffectComponent));
                    Child(root, "Sparks", Particles);
                    return root;
                case "StandardCrosshair":
                    root = Prefab(name, typeof(RawImage), typeof(CrosshairController));
                    root.GetComponent<CrosshairController>().spriteSpreadPositions = new CrosshairController.SpritePosition[4];
                    for (int i = 0; i < 4; i++) Child(root, "Nib", typeof(Image));
                    return root;
                case "Geyser":
                    root = Prefab(name);
                    Child(root, "Steam", Particles);
                    Child(root, "Dust", Particles);
                    return root;
                case "ToolbotBody":
                    root = Prefab(name, typeof(ModelLocator));
                    GameObject model = Child(Child(root, "ModelBase"), "mdlToolbot", typeof(SkateSparks));
                    root.GetComponent<ModelLocator>().modelTransform = model.transform;
                    model.GetComponent<SkateSparks>().leftParticleSystem = Child(model, "LeftSkateSparks", Particles).GetComponent<ParticleSystem>();
                    return root;
            }
            return null;
        }

        static EntityStateMachine Machine(GameObject root, string customName, Type initial, Type main)
        {
            var machine = root.AddComponent<EntityStateMachine>();
            machine.customName = customName;
            machine.initialStateType = new SerializableEntityStateType(initial);
            machine.mainStateType = new SerializableEntityStateType(main);
            return machine;
        }
    }
}
