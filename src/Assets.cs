/*
 * Loads the embedded asset bundle into a shared static field and adds the embedded sound bank to
 * SoundAPI. PopulateAssets must run before any Load call, because Load reads MainAssetBundle.
 */
using System.Reflection;
using R2API;
using UnityEngine;

namespace Bulma {
    class Assets {
        public static AssetBundle MainAssetBundle = null;

        public static T Load<T>(string name) where T : Object {
            return MainAssetBundle.LoadAsset<T>(name);
        }

        public static void PopulateAssets() {
            var execAssembly = Assembly.GetExecutingAssembly();

            // The resource name is built from the namespace name, giving
            // Bulma.AssetBundle.bulmaassets.
            using (var assetStream = execAssembly.GetManifestResourceStream($"{nameof(Bulma)}.AssetBundle." + $"{nameof(Bulma).ToLower()}assets")) {
                MainAssetBundle = AssetBundle.LoadFromStream(assetStream);
            }

            using (var bankStream = execAssembly.GetManifestResourceStream(nameof(Bulma) + "." + nameof(Bulma) + ".bnk")) {
                var bytes = new byte[bankStream.Length];
                bankStream.Read(bytes, 0, bytes.Length);
                SoundAPI.SoundBanks.Add(bytes);
            }
        }
    }
}
