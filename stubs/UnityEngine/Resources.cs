// Stand-in for the Unity engine's Resources (this machine has no Unity, and no Resources folders).
// ResourcesStandIn is the stand-in's own entry, not a Unity type: the host registers the project's assets
// under their Resources paths (without extension), and LoadAsync finds them there. A load is done by the
// time a coroutine that yields on it resumes (the next frame).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        /// <summary>The asset at the path of the given type (or a type derived from it); null if none.</summary>
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            return new ResourceRequest { asset = ResourcesStandIn.Find(path, type), isDone = true };
        }
    }

    /// <summary>The stand-in's own way to fill the Resources folders (not a Unity type).</summary>
    public static class ResourcesStandIn
    {
        private static readonly Dictionary<string, List<Object>> s_Assets = new Dictionary<string, List<Object>>();

        /// <summary>Puts the asset at the path, as a file under a Resources folder (path without extension).</summary>
        public static void Add(string path, Object asset)
        {
            if (!s_Assets.TryGetValue(path, out var list))
            {
                list = new List<Object>();
                s_Assets[path] = list;
            }

            list.Add(asset);
        }

        internal static void Clear() => s_Assets.Clear();

        internal static Object Find(string path, Type type)
        {
            if (!s_Assets.TryGetValue(path, out var list)) return null;
            foreach (var asset in list)
            {
                if (asset && type.IsInstanceOfType(asset)) return asset;
            }

            return null;
        }
    }
}
