// Stand-in for the Unity engine's PlayerPrefs (this machine has no Unity): the player's saved settings,
// kept for the run; a key never saved answers the default.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, int> s_Ints = new Dictionary<string, int>();

        public static int GetInt(string key, int defaultValue) => s_Ints.TryGetValue(key, out var value) ? value : defaultValue;

        public static int GetInt(string key) => GetInt(key, 0);

        public static void SetInt(string key, int value) => s_Ints[key] = value;
    }
}
