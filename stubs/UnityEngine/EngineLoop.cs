// Stand-in for the Unity engine's player loop (this machine has no Unity). EngineLoop is the stand-in's
// own entry, not a Unity type: the host (or a test) drives the game with Frame/Run, makes prefab assets
// with NewAsset, loads a scene with LoadScene and clears everything with Reset (touches come through
// InputStandIn). It sends the lifecycle messages as Unity does: Awake and OnEnable when a component
// becomes live, Start before its first Update, FixedUpdate (with the physics step), Update, coroutines,
// LateUpdate, and OnDisable/OnDestroy for the deferred destroys at frame end.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private static readonly List<GameObject> s_Objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly List<Object> s_PendingDestroy = new List<Object>();
        private static readonly List<KeyValuePair<Object, float>> s_DelayedDestroy = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();
        private static float s_FixedAccumulator;

        /// <summary>Run once per fixed step after FixedUpdate: the 2D physics step.</summary>
        internal static event Action<float> PhysicsStep;

        /// <summary>Makes a prefab asset: an object outside the scene that only Instantiate brings to life.</summary>
        public static GameObject NewAsset(string name) => new GameObject(name, true);

        /// <summary>Runs one frame of deltaTime (unscaled) seconds.</summary>
        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.Advance(deltaTime);
            Input.BeginFrame();

            for (var i = s_DelayedDestroy.Count - 1; i >= 0; i--)
            {
                if (s_DelayedDestroy[i].Value > Time.time) continue;
                ScheduleDestroy(s_DelayedDestroy[i].Key, 0f);
                s_DelayedDestroy.RemoveAt(i);
            }

            foreach (var b in s_Behaviours.ToArray())
            {
                if (b.m_Started || !IsLive(b) || !b.enabled) continue;
                b.m_Started = true;
                Send(b, "Start");
            }

            s_FixedAccumulator += Time.deltaTime;
            var frameDelta = Time.deltaTime;
            while (s_FixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
            {
                s_FixedAccumulator -= Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Broadcast("FixedUpdate");
                PhysicsStep?.Invoke(Time.fixedDeltaTime);
            }

            Time.deltaTime = frameDelta;
            Broadcast("Update");

            foreach (var b in s_Behaviours.ToArray())
            {
                if (!IsLive(b)) continue;
                foreach (var c in b.m_Coroutines.ToArray())
                {
                    if (c.Ready()) c.Step();
                }
            }

            Broadcast("LateUpdate");
            FlushDestroy();
        }

        /// <summary>Runs frames of deltaTime until the given (scaled-independent) seconds have passed.</summary>
        public static void Run(float seconds, float deltaTime = 1f / 60f)
        {
            var frames = Mathf.CeilToInt(seconds / deltaTime - 1e-4f);
            for (var i = 0; i < frames; i++)
            {
                Frame(deltaTime);
            }
        }

        /// <summary>Destroys every object, scene and asset alike (and forgets the registered assets, the clock and the random state), as a new run of the player would start.</summary>
        public static void Reset()
        {
            // OnDisable/OnDestroy handlers may make new objects: destroy until none is left.
            while (s_Objects.Exists(go => !go.m_Destroyed))
            {
                foreach (var go in s_Objects.ToArray())
                {
                    if (!go.m_Destroyed && go.transform.m_Parent == null) DestroyNow(go);
                }
            }

            s_Objects.Clear();
            s_Behaviours.Clear();
            s_PendingDestroy.Clear();
            s_DelayedDestroy.Clear();
            s_FixedAccumulator = 0f;
            Time.Reset();
            Random.Reset();
            ResourcesStandIn.Clear();
            Input.Reset();
        }

        /// <summary>
        /// Loads a scene as Unity does: the objects of the old scene that DontDestroyOnLoad did not keep are
        /// destroyed, build makes the new scene's objects (they wake as they are made), then
        /// SceneManager.sceneLoaded is raised.
        /// </summary>
        public static void LoadScene(string name, Action build)
        {
            UnloadScene();
            build();
            SceneManagement.SceneManager.RaiseSceneLoaded(name);
        }

        /// <summary>Destroys the scene objects that DontDestroyOnLoad did not keep, as a scene load does.</summary>
        internal static void UnloadScene()
        {
            foreach (var go in s_Objects.ToArray())
            {
                if (!go.m_Destroyed && go.transform.m_Parent == null && !go.m_IsAsset && !go.m_DontDestroyOnLoad) DestroyNow(go);
            }
        }

        internal static void Register(GameObject go) => s_Objects.Add(go);

        internal static void Adopt(GameObject copy)
        {
            copy.m_IsAsset = false;
            Refresh(copy);
        }

        internal static IEnumerable<GameObject> LiveObjects()
        {
            foreach (var go in s_Objects.ToArray())
            {
                if (!go.m_Destroyed && !go.IsAsset) yield return go;
            }
        }

        internal static IEnumerable<Object> SceneObjects(Type type, bool includeInactive)
        {
            foreach (var go in LiveObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.m_Components.ToArray())
                {
                    if (!c.m_Destroyed && type.IsInstanceOfType(c) && (includeInactive || !(c is Behaviour b) || b.enabled)) yield return c;
                }
            }
        }

        private static bool IsLive(Component c)
        {
            return !c.m_Destroyed && c.m_GameObject.activeInHierarchy && !c.m_GameObject.IsAsset;
        }

        private static void Broadcast(string message)
        {
            foreach (var b in s_Behaviours.ToArray())
            {
                if (b.m_Started && b.enabled && IsLive(b)) Send(b, message);
            }
        }

        /// <summary>Brings every component under the object in line with its active and enabled state.</summary>
        internal static void Refresh(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray())
            {
                Refresh(c);
            }

            foreach (var child in go.transform.m_Children.ToArray())
            {
                Refresh(child.m_GameObject);
            }
        }

        internal static void Refresh(Component c)
        {
            if (c.m_Destroyed) return;
            var live = IsLive(c);
            if (!(c is MonoBehaviour b))
            {
                // An engine component (particles, audio) plays on awake each time it becomes live.
                if (live && !c.m_Awoken) c.OnEngineAwake();
                c.m_Awoken = live;
                return;
            }

            if (live && !b.m_Awoken)
            {
                b.m_Awoken = true;
                s_Behaviours.Add(b);
                Send(b, "Awake");
                live = IsLive(b);
            }

            if (live && b.enabled && !b.m_OnEnableCalled)
            {
                b.m_OnEnableCalled = true;
                Send(b, "OnEnable");
            }
            else if ((!live || !b.enabled) && b.m_OnEnableCalled)
            {
                b.m_OnEnableCalled = false;
                Send(b, "OnDisable");
            }

            // Deactivating the object (not disabling the component) ends its coroutines.
            if (!IsLive(b)) b.StopAllCoroutines();
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (delay > 0f)
            {
                s_DelayedDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
                return;
            }

            if (obj.m_DestroyPending) return;
            obj.m_DestroyPending = true;
            s_PendingDestroy.Add(obj);
        }

        private static void FlushDestroy()
        {
            while (s_PendingDestroy.Count > 0)
            {
                var obj = s_PendingDestroy[0];
                s_PendingDestroy.RemoveAt(0);
                if (obj) DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            switch (obj)
            {
                case GameObject go:
                    // The transforms are taken first: destroyed components are no longer found.
                    var transforms = go.GetComponentsInChildren<Transform>(true);
                    var all = go.GetComponentsInChildren<Component>(true);
                    foreach (var c in all)
                    {
                        if (c is MonoBehaviour b && b.m_OnEnableCalled)
                        {
                            b.m_OnEnableCalled = false;
                            Send(b, "OnDisable");
                        }
                    }

                    foreach (var c in all)
                    {
                        DestroyComponent(c);
                    }

                    foreach (var t in transforms)
                    {
                        t.m_GameObject.m_Destroyed = true;
                        s_Objects.Remove(t.m_GameObject);
                    }

                    go.transform.m_Parent?.m_Children.Remove(go.transform);
                    go.transform.m_Parent = null;
                    break;

                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;

                case Component component:
                    if (component is MonoBehaviour mb && mb.m_OnEnableCalled)
                    {
                        mb.m_OnEnableCalled = false;
                        Send(mb, "OnDisable");
                    }

                    DestroyComponent(component);
                    component.m_GameObject.m_Components.Remove(component);
                    break;

                default:
                    obj.m_Destroyed = true;
                    break;
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed) return;
            if (c is MonoBehaviour b)
            {
                b.StopAllCoroutines();
                if (b.m_Awoken) Send(b, "OnDestroy");
                s_Behaviours.Remove(b);
            }

            c.m_Destroyed = true;
        }

        /// <summary>Calls the message method the component declares (any access), as Unity does; false if none.</summary>
        internal static bool Send(MonoBehaviour target, string message, params object[] args)
        {
            var method = FindMethod(target.GetType(), message, args.Length);
            if (method == null) return false;
            try
            {
                var result = method.Invoke(target, args.Length == 0 ? null : args);
                if (result is IEnumerator routine) target.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }

            return true;
        }

        private static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            if (s_Methods.TryGetValue(key, out var found)) return found;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(flags))
                {
                    if (m.Name == name && m.GetParameters().Length == argCount && !m.IsAbstract)
                    {
                        found = m;
                        break;
                    }
                }

                if (found != null) break;
            }

            s_Methods[key] = found;
            return found;
        }
    }
}
