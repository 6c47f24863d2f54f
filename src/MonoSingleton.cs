using UnityEngine;

/// <summary>
/// Singleton MonoBehaviour kept across scene loads. Instance takes the object in the scene or creates
/// one named after the type; Awake keeps the first instance and calls Init once.
/// </summary>
public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
    private static T _instance;

    public static T Instance
    {
        get
        {
            if (_instance != null) return _instance;

            _instance = FindObjectOfType<T>();
            if (_instance == null)
            {
                // Awake runs inside AddComponent and sets _instance there.
                new GameObject(typeof(T).Name).AddComponent<T>();
            }

            return _instance;
        }
    }

    private void Awake()
    {
        if (_instance == null) _instance = (T)this;
        DontDestroyOnLoad(gameObject);
        Init();
    }

    protected virtual void Init()
    {
    }
}
