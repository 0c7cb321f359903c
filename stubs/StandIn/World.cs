// Stand-in host: the world the game would run. It copies hierarchies, sends the lifecycle
// messages by reflection as Unity does, ticks the world and keeps the log.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    public static class Log
    {
        public static readonly List<string> lines = new List<string>();
        public static bool echo = true;

        public static void Write(string line)
        {
            lines.Add(line);
            if (echo) Console.WriteLine(line);
        }
    }

    public static class World
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        /// <summary>Objects that a new run keeps, such as the loaded plug-ins.</summary>
        public static readonly HashSet<GameObject> persistent = new HashSet<GameObject>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        const BindingFlags Instance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        internal static void Send(Component c, string message)
        {
            var key = (c.GetType(), message);
            if (!messages.TryGetValue(key, out MethodInfo method))
            {
                for (Type t = c.GetType(); t != null && method == null; t = t.BaseType)
                    method = t.GetMethod(message, Instance | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[key] = method;
            }
            method?.Invoke(c, null);
        }

        static bool IsEnabled(Component c) => c is not Behaviour b || b.enabled;

        /// <summary>Awake once, then OnEnable, for a component that has become live.</summary>
        internal static void Wake(Component c)
        {
            if (c.destroyed) return;
            // Awake is sent here even while the object is inactive in the hierarchy. Unity holds
            // Awake back until the object first becomes active; OnEnable is checked for activity
            // in both.
            if (!c.awoken)
            {
                c.awoken = true;
                Send(c, "Awake");
            }
            if (!c.destroyed && !c.enabledCalled && IsEnabled(c) && c.gameObject.activeInHierarchy)
            {
                c.enabledCalled = true;
                Send(c, "OnEnable");
            }
        }

        internal static void Sleep(Component c)
        {
            if (!c.enabledCalled) return;
            c.enabledCalled = false;
            Send(c, "OnDisable");
        }

        static IEnumerable<Component> Live() => objects.ToArray()
            .Where(o => o.inWorld && o.activeInHierarchy)
            .SelectMany(o => o.components.ToArray())
            .Where(c => !c.destroyed && IsEnabled(c) && c.awoken);

        /// <summary>One fixed tick and one frame: Start where due, then FixedUpdate, then Update.</summary>
        public static void Tick()
        {
            // Each tick sends exactly one FixedUpdate per Update and no LateUpdate. Unity runs
            // FixedUpdate zero or more times per frame as the fixed time step demands, and sends
            // LateUpdate after Update.
            var live = Live().ToList();
            foreach (Component c in live.Where(c => !c.started))
            {
                c.started = true;
                Send(c, "Start");
            }
            foreach (Component c in live) if (!c.destroyed && c.gameObject.inWorld && c.gameObject.activeInHierarchy) Send(c, "FixedUpdate");
            foreach (Component c in live) if (!c.destroyed && c.gameObject.inWorld && c.gameObject.activeInHierarchy) Send(c, "Update");
        }

        public static int Ticks(float seconds) => (int)Math.Round(seconds / Time.fixedDeltaTime);

        /// <summary>Ends every object of the run; prefabs, assets and persistent objects stay.</summary>
        public static void Reset()
        {
            foreach (GameObject o in objects.ToArray())
                if (o && o.inWorld && o.transform.parent == null && !persistent.Contains(o)) Object.DestroyImmediate(o);
        }

        public static IEnumerable<T> FindAll<T>() where T : Component => Live().OfType<T>().ToList();

        /// <summary>
        /// Copies a hierarchy. References inside the copy that pointed into the original now point
        /// into the copy. A prefab copy is not in the world; a world copy wakes its components.
        /// </summary>
        internal static GameObject Copy(GameObject original, string name, bool asPrefab, Transform parent = null, Vector3? position = null, Quaternion? rotation = null)
        {
            var map = new Dictionary<object, object>();
            GameObject copy = CopyObject(original.transform, map);
            copy.name = name;
            copy.prefab = asPrefab;
            if (parent != null) copy.transform.SetParent(parent);
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            foreach (var pair in map.ToArray())
                if (pair.Key is Component source && pair.Value is Component target)
                    CopyFields(source, target, map);
            if (!asPrefab && copy.inWorld && copy.activeInHierarchy)
                foreach (Component c in copy.GetComponentsInChildren<Component>(false)) Wake(c);
            return copy;
        }

        static GameObject CopyObject(Transform source, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name) { layer = source.gameObject.layer, activeSelfFlag = source.gameObject.activeSelfFlag };
            map[source.gameObject] = go;
            map[source] = go.transform;
            foreach (Component c in source.gameObject.components.Skip(1))
            {
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.gameObject = go;
                go.components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in source.children) CopyObject(child, map).transform.SetParent(go.transform);
            return go;
        }

        static void CopyFields(Component source, Component target, Dictionary<object, object> map)
        {
            // Every instance field is carried over, public or private, serialized or not. Unity's
            // Instantiate copies only serialized fields and leaves the rest at their defaults.
            for (Type t = source.GetType(); t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Instance | BindingFlags.DeclaredOnly))
                {
                    if (t == typeof(Transform) && (f.Name == "parentTransform" || f.Name == "children")) continue;
                    f.SetValue(target, Remap(f.GetValue(source), map));
                }
            }
        }

        static object Remap(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out object mapped) ? mapped : o;
                case string _:
                    return value;
                case Array array:
                    var arrayCopy = (Array)array.Clone();
                    for (int i = 0; i < arrayCopy.Length; i++) arrayCopy.SetValue(Remap(array.GetValue(i), map), i);
                    return arrayCopy;
                case IList list when value.GetType().IsGenericType:
                    var listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) listCopy.Add(Remap(item, map));
                    return listCopy;
            }
            // Any other reference object is returned as the same instance, so the copy shares it
            // with the original. Unity's Instantiate gives serializable class fields their own
            // copies.
            Type type = value.GetType();
            if (type.IsValueType && !type.IsPrimitive && !type.IsEnum && type.Namespace != "UnityEngine")
            {
                object boxed = value;
                foreach (FieldInfo f in type.GetFields(Instance)) f.SetValue(boxed, Remap(f.GetValue(boxed), map));
                return boxed;
            }
            return value;
        }
    }
}
