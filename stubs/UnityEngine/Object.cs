// Stand-in for the Unity engine's Object (this machine has no Unity): identity, the destroyed-is-null
// rule, Instantiate (a deep copy of a GameObject hierarchy), deferred Destroy and the scene queries.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        private static int s_NextId;

        private int m_InstanceId = ++s_NextId;
        private string m_Name = string.Empty;
        internal bool m_Destroyed;
        internal bool m_DestroyPending;

        public virtual string name
        {
            get => m_Name;
            set => m_Name = value;
        }

        public int GetInstanceID() => m_InstanceId;

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;

        public static implicit operator bool(Object o) => !IsNull(o);

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);

        public override int GetHashCode() => m_InstanceId;

        public override string ToString() => $"{name} ({GetType().FullName})";

        /// <summary>A plain copy of an asset that is not part of a hierarchy (a material, a clip).</summary>
        internal virtual Object CloneObject()
        {
            // This shallow copy leaves reference fields such as lists shared with the original,
            // while Unity's copy of an asset gets its own serialized data.
            var copy = (Object)MemberwiseClone();
            copy.m_InstanceId = ++s_NextId;
            copy.m_Destroyed = false;
            copy.m_DestroyPending = false;
            return copy;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Clone(original, parent, worldPositionStays, null, default);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Clone(original, null, true, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Clone(original, parent, true, position, rotation);
        }

        public static Object Instantiate(Object original) => Clone(original, null, true, null, default);

        private static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion rotation)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");

            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return original.CloneObject();

            // The copy is built as an asset (asleep); it wakes once it stands where it was asked to.
            var copy = ObjectCloner.CloneHierarchy(source, out var map);
            copy.name = source.name + "(Clone)";
            var trans = copy.transform;
            if (parent != null) trans.SetParent(parent, worldPositionStays);
            if (position.HasValue)
            {
                trans.position = position.Value;
                trans.rotation = rotation;
            }

            EngineLoop.Adopt(copy);

            return original is GameObject ? copy : map[original];
        }

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            EngineLoop.ScheduleDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // Unity documents DontDestroyOnLoad as working only for root objects and warns for
            // others; this stub instead marks the root above any object it is given, with no
            // warning.
            if (go != null) go.transform.root.gameObject.m_DontDestroyOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var obj in EngineLoop.SceneObjects(typeof(T), false))
            {
                return (T)obj;
            }

            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (var obj in EngineLoop.SceneObjects(typeof(T), false))
            {
                list.Add((T)obj);
            }

            return list.ToArray();
        }
    }
}
