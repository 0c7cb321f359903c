// Stand-in for Unity's asset loading (UnityEngine.AssetBundle, UnityEngine.AddressableAssets):
// bundles in the stand-in's plain text form, and the game's addressable placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Reads the text form: a line per asset or GameObject ("Type name Component ..."), children
    /// indented by two spaces under their parent. Lines starting with # are comments.
    /// </summary>
    public class AssetBundle : Object
    {
        readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static AssetBundle LoadFromStream(Stream stream)
        {
            var bundle = new AssetBundle();
            var parents = new List<GameObject>();
            foreach (string raw in new StreamReader(stream).ReadToEnd().Split('\n'))
            {
                string line = raw.TrimEnd('\r');
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
                int depth = (line.Length - line.TrimStart().Length) / 2;
                string[] words = line.Trim().Split(' ');
                if (words[0] != "GameObject")
                {
                    var asset = (Object)Activator.CreateInstance(Placeholders.FindType(words[0]), true);
                    asset.name = words[1];
                    bundle.assets[asset.name] = asset;
                    continue;
                }
                var go = new GameObject(words[1]);
                foreach (string component in words.Skip(2)) go.AddComponent(Placeholders.FindType(component));
                if (depth == 0)
                {
                    go.prefab = true;
                    bundle.assets[go.name] = go;
                }
                else go.transform.SetParent(parents[depth - 1].transform);
                if (parents.Count > depth) parents.RemoveRange(depth, parents.Count - depth);
                parents.Add(go);
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object => assets.TryGetValue(name, out Object asset) ? asset as T : null;
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        /// <summary>
        /// Any key that is not a string throws InvalidCastException here, where Unity accepts other
        /// key objects; the asset is looked up at once rather than loaded asynchronously.
        /// </summary>
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) => new AsyncOperationHandle<T>((T)(object)Placeholders.Get((string)key, typeof(T)));
    }

    public struct AsyncOperationHandle<T>
    {
        readonly T result;
        public AsyncOperationHandle(T result) { this.result = result; }
        /// <summary>
        /// Returns the stored result at once; in Unity this blocks until the load finishes.
        /// </summary>
        public T WaitForCompletion() => result;
    }
}
