// Stand-in for the Unity engine's components and assets (UnityEngine, UnityEngine.UI, TMPro):
// animators, renderers, materials, particles, physics parts and the UI pieces the plug-in edits.
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        /// <summary>The state last played on each layer.</summary>
        internal readonly Dictionary<string, string> layerStates = new Dictionary<string, string>();
        public RuntimeAnimatorController runtimeAnimatorController;

        public float GetFloat(string name) => floats.TryGetValue(name, out float v) ? v : 0f;
        public void SetFloat(string name, float value) => floats[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out bool v) && v;
        public void SetBool(string name, bool value) => bools[name] = value;
        public void Play(string stateName, int layer) => PlayOnLayer("layer " + layer, stateName);

        internal void PlayOnLayer(string layer, string stateName)
        {
            layerStates[layer] = stateName;
            Log.Write($"animation {layer}: {stateName}");
        }
    }

    public class RuntimeAnimatorController : Object { }

    public class Texture : Object
    {
        public int width = 1, height = 1;
    }

    public class Texture2D : Texture { }

    public class Sprite : Object
    {
        public Texture2D texture = new Texture2D();

        /// <summary>
        /// The rect, pivot and pixelsPerUnit are ignored here; Unity builds the sprite from them.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) => new Sprite { texture = texture, name = texture.name };
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        public string[] shaderKeywords;
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        public Material() { SetTexture("_MainTex", new Texture2D()); }
        /// <summary>
        /// Only the name and the stored properties are copied, not shaderKeywords. Unity's copy
        /// constructor carries the keywords over as well.
        /// </summary>
        public Material(Material source)
        {
            name = source.name;
            properties = new Dictionary<string, object>(source.properties);
        }

        public Texture GetTexture(string name) => properties.TryGetValue(name, out object v) ? v as Texture : null;
        public void SetTexture(string name, Texture value) => properties[name] = value;
        public void SetFloat(string name, float value) => properties[name] = value;
        public void SetColor(string name, Color value) => properties[name] = value;
    }

    public class PhysicMaterial : Object { }

    public class Renderer : Component
    {
        public Material material = new Material();
        public bool enabled = true;
    }

    public class SkinnedMeshRenderer : Renderer { }
    public class MeshRenderer : Renderer { }
    public class TrailRenderer : Renderer { }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderSpace alignment;
    }

    public class ParticleSystem : Component
    {
        public float simulationSpeed = 1f;
        public MainModule main => new MainModule(this);

        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public float simulationSpeed { get => system.simulationSpeed; set => system.simulationSpeed = value; }
        }
    }

    public class Light : Behaviour
    {
        public float range;
        public Color color;
    }

    public class Collider : Component
    {
        public PhysicMaterial material;
        public PhysicMaterial sharedMaterial;
    }

    public class CapsuleCollider : Collider
    {
        public float radius, height;
    }

    public class SphereCollider : Collider
    {
        public float radius;
    }

    public class Rigidbody : Component
    {
        public float mass = 1f;
    }

    public class CharacterJoint : Component
    {
        public bool autoConfigureConnectedAnchor;
        public bool enablePreprocessing;
        public Rigidbody connectedBody;
    }

    public static class Resources
    {
        /// <summary>
        /// This always returns an empty array. Unity returns every loaded object of the type,
        /// including assets and inactive objects.
        /// </summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => new T[0];
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite;
    }

    public class RawImage : Behaviour
    {
        public Texture texture;
    }
}

namespace TMPro
{
    public class TextMeshPro : UnityEngine.Behaviour
    {
        public string text = "";
    }
}
