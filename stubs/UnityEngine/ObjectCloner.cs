// Stand-in for the Unity engine's Instantiate copy (this machine has no Unity): a GameObject hierarchy is
// copied with its components; a component's serialized fields (public or [SerializeField]; every field of
// an engine component) are copied, and references to objects inside the copied hierarchy point at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class ObjectCloner
    {
        private static readonly object Skip = new object();
        private static readonly MethodInfo MemberwiseCloneMethod =
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        public static GameObject CloneHierarchy(GameObject source, out Dictionary<Object, Object> map)
        {
            map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var root = CopyObjects(source, null, map, true);
            foreach (var pair in map)
            {
                if (pair.Key is Component src && !(src is Transform)) CopyFields(src, (Component)pair.Value, map);
            }

            return root;
        }

        private static GameObject CopyObjects(GameObject src, Transform parent, Dictionary<Object, Object> map, bool isRoot)
        {
            var go = new GameObject(src.name, isRoot)
            {
                m_ActiveSelf = src.m_ActiveSelf,
                layer = src.layer,
                tag = src.tag,
            };
            map[src] = go;
            var trans = go.transform;
            map[src.transform] = trans;
            trans.localPosition = src.transform.localPosition;
            trans.localRotation = src.transform.localRotation;
            trans.localScale = src.transform.localScale;
            if (parent != null)
            {
                trans.m_Parent = parent;
                parent.m_Children.Add(trans);
            }

            foreach (var c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_GameObject = go;
                if (c is Behaviour b) ((Behaviour)copy).m_Enabled = b.m_Enabled;
                go.m_Components.Add(copy);
                map[c] = copy;
            }

            foreach (var child in src.transform.m_Children)
            {
                CopyObjects(child.m_GameObject, trans, map, false);
            }

            return go;
        }

        private static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                var engine = t.Assembly == typeof(Object).Assembly;
                foreach (var field in t.GetFields(flags))
                {
                    if (!engine && (field.IsInitOnly || !IsSerialized(field))) continue;
                    var value = Remap(field.GetValue(src), map, engine);
                    if (value != Skip) field.SetValue(dst, value);
                }
            }
        }

        private static bool IsSerialized(FieldInfo field)
        {
            if (field.IsDefined(typeof(NonSerializedAttribute))) return false;
            return field.IsPublic || field.IsDefined(typeof(SerializeField));
        }

        private static object Remap(object value, Dictionary<Object, Object> map, bool engine)
        {
            switch (value)
            {
                // Null stays null here, while Unity's copy gives a serialized string field an
                // empty string and a serialized [Serializable] class field a new instance.
                case null:
                    return null;
                case Object obj:
                    return map.TryGetValue(obj, out var copy) ? copy : obj;
                case string _:
                    return value;
                case Array array:
                    var newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (var i = 0; i < array.Length; i++)
                    {
                        var item = Remap(array.GetValue(i), map, engine);
                        newArray.SetValue(item == Skip ? null : item, i);
                    }

                    return newArray;
            }

            var type = value.GetType();
            // A struct is returned as is, so a reference inside it to an object in the copied
            // hierarchy still points at the original, unlike Unity, which remaps it.
            if (type.IsValueType) return value;
            // Nested lists are copied here element by element, though Unity does not serialize
            // nested containers.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value)
                {
                    var copy = Remap(item, map, engine);
                    list.Add(copy == Skip ? null : copy);
                }

                return list;
            }

            // Dictionary carries [Serializable] in .NET, so it passes this test and is copied
            // here, though Unity does not serialize dictionaries; private fields are copied too,
            // where Unity copies only public or [SerializeField] ones.
            if (type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type))
            {
                var clone = MemberwiseCloneMethod.Invoke(value, null);
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var copy = Remap(field.GetValue(value), map, true);
                        if (copy != Skip) field.SetValue(clone, copy);
                    }
                }

                return clone;
            }

            // Unity does not serialize other classes: a game component keeps what its constructor made.
            return engine ? value : Skip;
        }
    }
}
