using SelmeTix.Algorithm;
using UnityEngine;

namespace SelmeTix.Unity
{
    /// <summary>
    /// Pool of prefab instances kept under Root. Get places an instance and activates it; Recycle
    /// deactivates it and puts it back under Root, and past the maximum size it is destroyed.
    /// </summary>
    public class PrefabPool<T> : Pool<T> where T : Component
    {
        private readonly T _prefab;

        public Transform Root { get; }

        public PrefabPool(Transform root, T prefab, int maxSize) : base(maxSize)
        {
            Root = root;
            _prefab = prefab;
        }

        /// <summary>
        /// Makes its own inactive root, kept across scene loads, so idle instances stay asleep.
        /// </summary>
        public PrefabPool(string rootName, T prefab, int maxSize) : base(maxSize)
        {
            var go = new GameObject(rootName);
            go.SetActive(false);
            Object.DontDestroyOnLoad(go);
            Root = go.transform;
            _prefab = prefab;
        }

        protected override T CreateInstance()
        {
            var inst = Object.Instantiate(_prefab, Root);
            inst.gameObject.SetActive(false);
            return inst;
        }

        protected override void DestroyInstance(T inst)
        {
            Object.Destroy(inst.gameObject);
        }

        /// <summary>
        /// Stays under Root, at the given world position.
        /// </summary>
        public T Get(Vector3 pos)
        {
            var inst = base.Get();
            inst.transform.SetParent(Root, false);
            inst.transform.position = pos;
            inst.gameObject.SetActive(true);
            return inst;
        }

        public T Get(Transform parent) => Get(parent, Vector3.zero, Quaternion.identity);

        public T Get(Transform parent, Vector3 pos) => Get(parent, pos, Quaternion.identity);

        /// <summary>
        /// Local position and rotation under the parent.
        /// </summary>
        public T Get(Transform parent, Vector3 pos, Quaternion rot)
        {
            var inst = base.Get();
            var trans = inst.transform;
            trans.SetParent(parent, false);
            trans.localPosition = pos;
            trans.localRotation = rot;
            inst.gameObject.SetActive(true);
            return inst;
        }

        public override bool Recycle(T inst)
        {
            inst.gameObject.SetActive(false);
            if (!base.Recycle(inst)) return false;

            inst.transform.SetParent(Root, false);
            return true;
        }
    }
}
