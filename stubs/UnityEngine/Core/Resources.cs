// Stand-in for Unity's UnityEngine.Resources: loads the assets the host registered under Resources paths.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Resources
    {
        static readonly List<KeyValuePair<string, Object>> s_Assets = new List<KeyValuePair<string, Object>>();

        // Host-facing: registers an asset at a path ("Levels/LEVEL_001"); a GameObject becomes a prefab (EngineLoop.Asset).
        // An asset of the same type at the same path is replaced.
        public static void Register(string path, Object asset)
        {
            if (asset is GameObject go) EngineLoop.Asset(go);
            s_Assets.RemoveAll(a => string.Equals(a.Key, path, StringComparison.OrdinalIgnoreCase) && a.Value.GetType() == asset.GetType());
            s_Assets.Add(new KeyValuePair<string, Object>(path, asset));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            foreach (KeyValuePair<string, Object> a in s_Assets)
                if (string.Equals(a.Key, path, StringComparison.OrdinalIgnoreCase) && systemTypeInstance.IsInstanceOfType(a.Value) && a.Value)
                    return a.Value;
            return null;
        }

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        // Every asset of the type under the folder (and its subfolders), in path order.
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string prefix = path.TrimEnd('/');
            prefix = prefix.Length == 0 ? "" : prefix + "/";
            var found = new List<KeyValuePair<string, Object>>();
            foreach (KeyValuePair<string, Object> a in s_Assets)
                if (a.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && systemTypeInstance.IsInstanceOfType(a.Value) && a.Value)
                    found.Add(a);
            found.Sort((x, y) => string.CompareOrdinal(x.Key, y.Key));
            return found.ConvertAll(a => a.Value).ToArray();
        }
    }
}
