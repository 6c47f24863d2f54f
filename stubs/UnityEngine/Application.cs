// Stand-in for the Unity engine's Application (this machine has no Unity): the data folder is the
// program's own folder (saved files go to its PersistentData folder), and an opened URL is only reported on the console.
using System;

namespace UnityEngine
{
    public static class Application
    {
        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');

        /// <summary>Unity's default bundle identifier for a project with no Player Settings of its own.</summary>
        public static string identifier => "com.DefaultCompany.ImmortalSword";

        public static string persistentDataPath => System.IO.Path.Combine(dataPath, "PersistentData");

        public static void OpenURL(string url) => Debug.Log("Application.OpenURL " + url);
    }
}
