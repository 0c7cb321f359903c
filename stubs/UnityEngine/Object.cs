// Stand-in for the Unity engine's object model (UnityEngine): objects, game objects, components,
// the transform hierarchy, instantiation and the lifecycle messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using StandIn;

namespace UnityEngine
{
    public class Object
    {
        string objectName = "";
        public virtual string name { get => objectName; set => objectName = value; }
        public HideFlags hideFlags;
        internal bool destroyed;

        public static implicit operator bool(Object o) => o is not null && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object other ? this == other : o is null && !this;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        /// <summary>
        /// Ignores the delay t and destroys at once; Unity waits t seconds and then destroys at the
        /// end of the frame.
        /// </summary>
        public static void Destroy(Object obj, float t = 0f) => DestroyImmediate(obj);

        public static void DestroyImmediate(Object obj)
        {
            if (!obj) return;
            // A Transform falls through to the last branch and is only marked destroyed, whereas
            // Unity refuses to destroy a Transform.
            if (obj is GameObject go) go.DestroySelf();
            else if (obj is Component c && c is not Transform) c.gameObject.RemoveComponent(c);
            else obj.destroyed = true;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is GameObject go) return (T)(Object)World.Copy(go, go.name + "(Clone)", false);
            if (original is Material material) return (T)(Object)new Material(material) { name = material.name + "(Clone)" };
            // Any other object, a Component included, is copied member by member on its own; Unity
            // clones a component's whole GameObject and returns the copy's matching component.
            var copy = (T)original.MemberwiseClone();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
        {
            GameObject copy = World.Copy(original, original.name + "(Clone)", false, parent, position, rotation);
            if (copy.inWorld) Log.Write($"spawn {copy.name} at {(parent ? parent.name : position.ToString())}");
            return copy;
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) => Instantiate(original, position, rotation, null);

        /// <summary>
        /// Casts to GameObject, so a Component original throws InvalidCastException; Unity accepts
        /// components here.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)(Object)Instantiate((GameObject)(Object)original, position, rotation, null);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal bool prefab;
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
            World.objects.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => activeSelfFlag;
        public bool activeInHierarchy => activeSelfFlag && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>In the world (not a prefab or an asset): the root was not made a prefab.</summary>
        internal bool inWorld => !transform.root.gameObject.prefab && !destroyed;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (inWorld && activeInHierarchy) World.Wake(c);
            return c;
        }

        internal void RemoveComponent(Component c)
        {
            if (!components.Contains(c)) return;
            World.Sleep(c);
            components.Remove(c);
            c.destroyed = true;
        }

        internal void DestroySelf()
        {
            foreach (Transform child in transform.children.ToArray()) child.gameObject.DestroySelf();
            foreach (Component c in components.ToArray())
            {
                World.Sleep(c);
                c.destroyed = true;
            }
            transform.SetParent(null);
            destroyed = true;
            World.objects.Remove(this);
        }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value) return;
            bool world = inWorld, wasActive = activeInHierarchy;
            Component[] before = world && wasActive ? GetComponentsInChildren<Component>(false) : null;
            activeSelfFlag = value;
            if (!world || wasActive == activeInHierarchy) return;
            Log.Write((value ? "shown " : "hidden ") + name);
            if (value)
            {
                foreach (Component c in GetComponentsInChildren<Component>(false)) World.Wake(c);
            }
            else
            {
                foreach (Component c in before) World.Sleep(c);
            }
        }

        public T GetComponent<T>() => transform.GetComponent<T>();
        public T[] GetComponents<T>() => transform.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        internal bool awoken, enabledCalled, started;

        public T GetComponent<T>()
        {
            foreach (Component c in gameObject.components) if (c is T t) return t;
            return default;
        }

        public T[] GetComponents<T>() => gameObject.components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        /// <summary>Self first, depth first; without includeInactive, inactive objects below this one are skipped.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(transform, true);
            return found.ToArray();

            void Collect(Transform t, bool isRoot)
            {
                if (!isRoot && !includeInactive && !t.gameObject.activeSelf) return;
                found.AddRange(t.gameObject.components.OfType<T>());
                foreach (Transform child in t.children) Collect(child, false);
            }
        }
    }

    public class Behaviour : Component
    {
        bool enabledFlag = true;
        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (gameObject.inWorld && gameObject.activeInHierarchy)
                {
                    if (value) World.Wake(this); else World.Sleep(this);
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => parentTransform; set => SetParent(value); }
        public Transform root => parentTransform == null ? this : parentTransform.root;
        public int childCount => children.Count;

        /// <summary>
        /// Keeps the local position, rotation and scale, so the world pose changes with the new
        /// parent; Unity's one-argument SetParent keeps the world pose.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            if (parentTransform != null) parentTransform.children.Remove(this);
            parentTransform = newParent;
            if (newParent != null) newParent.children.Add(this);
        }

        public Transform GetChild(int index) => children[index];

        /// <summary>
        /// Matches direct children by exact name only; Unity's Find also takes paths split by '/'.
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.name == n);

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 lossyScale => parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 local) => position + rotation * Vector3.Scale(lossyScale, local);

        public Vector3 InverseTransformPoint(Vector3 world)
        {
            Vector3 s = lossyScale, l = Quaternion.Inverse(rotation) * (world - position);
            return new Vector3(l.x / s.x, l.y / s.y, l.z / s.z);
        }
    }
}
