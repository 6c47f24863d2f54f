// Stand-in for the Unity engine's SceneManager (this machine has no Unity): scenes are built by the host
// through EngineLoop.LoadScene, which raises sceneLoaded once the new scene's objects are made.
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive,
    }

    public struct Scene
    {
        internal string m_Name;

        public string name => m_Name;
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        internal static void RaiseSceneLoaded(string name)
        {
            sceneLoaded?.Invoke(new Scene { m_Name = name }, LoadSceneMode.Single);
        }
    }
}
