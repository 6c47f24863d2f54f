// Stand-in for the Unity engine's LayerMask and the project's tag and layer table (this machine has no
// Unity): the names come from ProjectSettings/TagManager.asset beside the program, as Unity reads them.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public struct LayerMask
    {
        private int m_Mask;

        public int value
        {
            get => m_Mask;
            set => m_Mask = value;
        }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;

        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static int NameToLayer(string layerName) => Array.IndexOf(TagManager.Layers, layerName);

        public static int GetMask(params string[] layerNames)
        {
            var mask = 0;
            foreach (var n in layerNames)
            {
                var layer = NameToLayer(n);
                if (layer != -1) mask |= 1 << layer;
            }

            return mask;
        }
    }

    internal static class TagManager
    {
        private static readonly string[] BuiltinTags = { "Untagged", "Respawn", "Finish", "EditorOnly", "MainCamera", "Player", "GameController" };
        private static string[] s_Layers;
        private static List<string> s_Tags;

        internal static string[] Layers
        {
            get
            {
                if (s_Layers == null) Load();
                return s_Layers;
            }
        }

        internal static bool IsTag(string tag)
        {
            if (s_Tags == null) Load();
            return s_Tags.Contains(tag);
        }

        private static void Load()
        {
            var layers = new List<string>();
            s_Tags = new List<string>(BuiltinTags);
            // The table is read from disk on first use. If the file is missing or unreadable,
            // File.ReadAllLines throws out of whichever call first needs the table, such as
            // NameToLayer or FindGameObjectsWithTag. Unity holds this table itself and never fails
            // here.
            var path = Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "TagManager.asset");
            List<string> section = null;
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line == "tags:") section = s_Tags;
                else if (line == "layers:") section = layers;
                else if (line.StartsWith("-") && section != null) section.Add(line.Substring(1).Trim());
                else if (line.EndsWith(":")) section = null;
            }

            // Empty layer slots have no name, and no name maps to them.
            for (var i = 0; i < layers.Count; i++)
            {
                if (layers[i].Length == 0) layers[i] = null;
            }

            while (layers.Count < 32) layers.Add(null);
            s_Layers = layers.ToArray();
        }
    }
}
