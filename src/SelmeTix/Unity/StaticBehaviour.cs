using UnityEngine;

namespace SelmeTix.Unity
{
    /// <summary>
    /// Singleton MonoBehaviour. Inst is lazy: it takes the object already in the scene, or creates one
    /// that is kept across scene loads. It does not rely on Awake, which subclasses may hide.
    /// </summary>
    public abstract class StaticBehaviour<T> : MonoBehaviour where T : StaticBehaviour<T>
    {
        private static T _inst;

        protected static T Inst
        {
            get
            {
                // A destroyed instance compares equal to null, so a new one takes its place.
                if (_inst != null) return _inst;

                _inst = FindObjectOfType<T>();
                if (_inst != null) return _inst;

                var go = new GameObject(typeof(T).Name);
                DontDestroyOnLoad(go);
                _inst = go.AddComponent<T>();
                return _inst;
            }
        }

        protected virtual void Awake()
        {
        }
    }
}
