// Stand-in for the Unity engine's GameObject (this machine has no Unity): components, activation,
// layer and tag, and the scene look-ups by name and tag.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_IsAsset;
        internal bool m_DontDestroyOnLoad;
        private Transform m_Transform;
        private int m_Layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (var type in components)
            {
                AddComponent(type);
            }
        }

        internal GameObject(string name, bool isAsset)
        {
            this.name = name;
            m_IsAsset = isAsset;
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            EngineLoop.Register(this);
        }

        public Transform transform => m_Transform;

        /// <summary>
        /// Any string is accepted here; Unity rejects a tag that is not defined in the tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public int layer
        {
            get => m_Layer;
            set
            {
                if (value < 0 || value > 31) throw new ArgumentException("A game object can only be in one layer. The layer needs to be in the range [0...31]");
                m_Layer = value;
            }
        }

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                for (var t = m_Transform; t != null; t = t.m_Parent)
                {
                    if (!t.m_GameObject.m_ActiveSelf) return false;
                }

                return !m_Destroyed;
            }
        }

        /// <summary>An object under a prefab asset (or a copy not yet placed) is not in the scene.</summary>
        internal bool IsAsset
        {
            get
            {
                for (var t = m_Transform; t != null; t = t.m_Parent)
                {
                    if (t.m_GameObject.m_IsAsset) return true;
                }

                return false;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            EngineLoop.Refresh(this);
        }

        /// <summary>
        /// This only compares strings, so an undefined tag just gives false; Unity reports an error
        /// for a tag that is not defined.
        /// </summary>
        public bool CompareTag(string tag) => this.tag == tag;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return null;
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var needed in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                {
                    if (needed != null && GetComponent(needed) == null && !needed.IsAbstract) AddComponent(needed);
                }
            }

            var component = (Component)Activator.CreateInstance(type, true);
            component.m_GameObject = this;
            m_Components.Add(component);
            EngineLoop.Refresh(component);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_Components)
            {
                if (c is T t && !c.m_Destroyed) return t;
            }

            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components)
            {
                if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
            }

            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in m_Components)
            {
                if (c is T t && !c.m_Destroyed) list.Add(t);
            }

            return list.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(m_Transform, includeInactive, list);
            return list.ToArray();
        }

        private static void Collect<T>(Transform t, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !t.m_GameObject.activeInHierarchy) return;
            foreach (var c in t.m_GameObject.m_Components)
            {
                if (c is T item && !c.m_Destroyed) list.Add(item);
            }

            foreach (var child in t.m_Children)
            {
                Collect(child, includeInactive, list);
            }
        }

        /// <summary>
        /// Every ancestor is searched, inactive ones included; Unity's GetComponentInParent without
        /// an argument skips components on inactive objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = m_Transform; t != null; t = t.m_Parent)
            {
                var c = t.m_GameObject.GetComponent<T>();
                if (c != null) return c;
            }

            return default;
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);

        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            var received = false;
            foreach (var c in m_Components.ToArray())
            {
                if (c is MonoBehaviour b && !b.m_Destroyed)
                {
                    received |= value == null ? EngineLoop.Send(b, methodName) : EngineLoop.Send(b, methodName, value);
                }
            }

            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError($"SendMessage {methodName} has no receiver!");
            }
        }

        public static GameObject Find(string name)
        {
            // A path "a/b" names a root object and a child under it; a plain name matches anywhere.
            foreach (var go in EngineLoop.LiveObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (name.Contains('/'))
                {
                    var root = go.transform.root;
                    var path = name.TrimStart('/');
                    var slash = path.IndexOf('/');
                    if (go == root.gameObject && root.name == path.Substring(0, slash))
                    {
                        var found = root.Find(path.Substring(slash + 1));
                        if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
                    }
                }
                else if (go.name == name)
                {
                    return go;
                }
            }

            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);

        public static GameObject FindWithTag(string tag)
        {
            var all = FindGameObjectsWithTag(tag);
            return all.Length > 0 ? all[0] : null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            if (!TagManager.IsTag(tag)) throw new UnityException($"Tag: {tag} is not defined.");
            var list = new List<GameObject>();
            foreach (var go in EngineLoop.LiveObjects())
            {
                if (go.activeInHierarchy && go.tag == tag) list.Add(go);
            }

            return list.ToArray();
        }
    }

    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver,
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message)
        {
        }
    }
}
