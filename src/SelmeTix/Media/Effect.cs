/*
 * Plays prefab-based effects from per-prefab pools and tracks each live instance by a numeric id.
 * Each prefab gets a Cache that reads looping and duration once from the prefab root; a play call
 * takes an Entity from it, gives it the next id, places it in the world or under a parent, and
 * registers non-looping ones with a TimeoutMonitor built with StopInternal as its callback.
 * Stopping recycles the Entity, which parks the instance under this object's inactive transform.
 * Timeouts are checked at the start of each play call.
 */
using System.Collections.Generic;
using UnityEngine;
using SelmeTix.Unity;
using SelmeTix.Algorithm;

namespace SelmeTix.Media
{
    public class Effect : StaticBehaviour<Effect>
    {
        private const int InitMonitorSize = 128;
        private const float RecycleInterval = 1f;

        private Transform _trans;
        private Dictionary<GameObject, Cache> _cacheMap;
        private Dictionary<uint, Entity> _entityMap;
        private TimeoutMonitor<uint> _monitor;
        /// <summary>
        /// Incremented once per play call starting from 1, so ids of stopped effects are not
        /// reissued until the uint range wraps.
        /// </summary>
        private uint _nextId;

        #region API

        public static void Preheat(GameObject prefab, int amount)
        {
            Inst.PreheatInternal(prefab, amount);
        }

        public static uint PlayOnWorld(GameObject prefab, Vector3 pos, Quaternion rot, Vector3 scale)
        {
            return Inst.PlayOnWorldInternal(prefab, pos, rot, scale);
        }

        public static uint PlayOnWorld(GameObject prefab, Vector3 pos, Quaternion rot)
        {
            return Inst.PlayOnWorldInternal(prefab, pos, rot, Vector3.one);
        }

        public static uint PlayOnWorld(GameObject prefab, Vector3 pos)
        {
            return Inst.PlayOnWorldInternal(prefab, pos, Quaternion.identity, Vector3.one);
        }

        public static uint PlayOnWorld(GameObject prefab)
        {
            return Inst.PlayOnWorldInternal(prefab, Vector3.zero, Quaternion.identity, Vector3.one);
        }

        public static uint PlayOnParent(GameObject prefab, Transform parent, Vector3 locPos, Quaternion locRot, Vector3 locScale)
        {
            return Inst.PlayOnParentInternal(prefab, parent, locPos, locRot, locScale);
        }

        public static uint PlayOnParent(GameObject prefab, Transform parent, Vector3 locPos, Quaternion locRot)
        {
            return Inst.PlayOnParentInternal(prefab, parent, locPos, locRot, Vector3.one);
        }

        public static uint PlayOnParent(GameObject prefab, Transform parent, Vector3 locPos)
        {
            return Inst.PlayOnParentInternal(prefab, parent, locPos, Quaternion.identity, Vector3.one);
        }

        public static uint PlayOnParent(GameObject prefab, Transform parent)
        {
            return Inst.PlayOnParentInternal(prefab, parent, Vector3.zero, Quaternion.identity, Vector3.one);
        }

        public static void Stop(uint id)
        {
            Inst.StopInternal(id);
        }

        public static void StopAll()
        {
            Inst.StopAllInternal();
        }

        public static void StopEmit(uint id)
        {
            Inst.StopEmitInternal(id);
        }

        public static void Clear()
        {
            Inst.ClearInternal();
        }

        #endregion

        #region Init

        private void Awake()
        {
            _trans = transform;
            _cacheMap = new Dictionary<GameObject, Cache>();
            _entityMap = new Dictionary<uint, Entity>();
            _monitor = new TimeoutMonitor<uint>(InitMonitorSize, RecycleInterval, StopInternal);
            _nextId = 1;

            // The root stays inactive, so instances parked under it by Cache.Recycle are hidden
            // until a play call reparents them.
            gameObject.SetActive(false);
        }

        private Cache GetCache(GameObject prefab)
        {
            if (_cacheMap.TryGetValue(prefab, out var cache)) return cache;

            // Pools are keyed by prefab reference, so different prefab assets never share
            // instances.
            cache = new Cache(_trans, prefab);
            _cacheMap.Add(prefab, cache);

            return cache;
        }

        #endregion

        #region Effect API Impl

        public void PreheatInternal(GameObject prefab, int amount)
        {
            var cache = GetCache(prefab);
            cache.Preheat(amount);
        }

        private uint PlayOnWorldInternal(GameObject prefab, Vector3 pos, Quaternion rot, Vector3 scale)
        {
            _monitor.CheckTimeouts();
            var cache = GetCache(prefab);
            var entity = cache.Get();
            entity.Id = _nextId++;
            // Detaching to the scene root takes the instance out from under the inactive pool
            // root; the world pose is applied right after.
            entity.SetParent(null);
            entity.SetPose(pos, rot, scale);
            _entityMap.Add(entity.Id, entity);
            // Looping effects are not timed; they run until Stop, StopAll, or StopEmit followed by
            // their duration.
            if (!entity.Loop)
            {
                _monitor.Add(entity.Id, entity.Duration);
            }

            return entity.Id;
        }

        private uint PlayOnParentInternal(GameObject prefab, Transform parent, Vector3 locPos, Quaternion locRot, Vector3 locScale)
        {
            _monitor.CheckTimeouts();
            var cache = GetCache(prefab);
            var entity = cache.Get();
            entity.Id = _nextId++;
            entity.SetParent(parent);
            entity.SetLocalPose(locPos, locRot, locScale);
            _entityMap.Add(entity.Id, entity);
            if (!entity.Loop)
            {
                _monitor.Add(entity.Id, entity.Duration);
            }

            return entity.Id;
        }

        private void StopInternal(uint id)
        {
            // Unknown or already stopped ids return here, including ids still registered with the
            // monitor after Stop or StopAll.
            if (!_entityMap.TryGetValue(id, out var entity)) return;

            entity.Recycle();
            _entityMap.Remove(id);
        }

        private void StopAllInternal()
        {
            // Ids registered with the monitor stay there; StopInternal finds no entity for them
            // later and returns.
            foreach (var entity in _entityMap.Values)
            {
                entity.Recycle();
            }

            _entityMap.Clear();
        }

        private void StopEmitInternal(uint id)
        {
            if (!_entityMap.TryGetValue(id, out var entity)) return;

            entity.StopEmit();
            // A non-looping effect has been timed since its play call; a looping one is timed now,
            // so it is recycled Duration seconds after emission stops.
            if (!entity.Loop) return;

            _monitor.Add(entity.Id, entity.Duration);
        }

        private void ClearInternal()
        {
            // Live effects are destroyed too, wherever they play.
            foreach (var entity in _entityMap.Values)
            {
                entity.DestroyObject();
            }

            // The monitor is cleared too, so pending timeouts for destroyed instances are dropped.
            _cacheMap.Clear();
            _entityMap.Clear();
            _monitor.Clear();

            // Destroy is deferred to the end of the frame, so the children are walked by index.
            for (var i = _trans.childCount - 1; i >= 0; i--)
            {
                Destroy(_trans.GetChild(i).gameObject);
            }
        }

        #endregion

        #region Entity

        /// <summary>
        /// Copied by value into each Entity; Loop is false and Duration 0 when the prefab root has
        /// neither component.
        /// </summary>
        private struct Info
        {
            public bool Loop;
            public float Duration;
        }

        private class Entity
        {
            private readonly Cache _cache;
            private readonly Transform _trans;
            private readonly Info _info;
            private readonly EffectAnimator _effectAnim;
            private readonly ParticleSystem _particle;

            public uint Id { get; set; }

            public Entity(Cache cache, Transform trans, Info info)
            {
                _cache = cache;
                _trans = trans;
                _info = info;
                // Only the instance root is searched, and either component may be missing.
                _effectAnim = trans.GetComponent<EffectAnimator>();
                _particle = trans.GetComponent<ParticleSystem>();
            }

            public bool Loop
            {
                get { return _info.Loop; }
            }

            public float Duration
            {
                get { return _info.Duration; }
            }

            public void SetParent(Transform parent)
            {
                // worldPositionStays false keeps local position, rotation and scale across the
                // reparent.
                _trans.SetParent(parent, false);
            }

            public void SetPose(Vector3 pos, Quaternion rot, Vector3 scale)
            {
                _trans.position = pos;
                _trans.rotation = rot;
                _trans.localScale = scale;
            }

            public void SetLocalPose(Vector3 pos, Quaternion rot, Vector3 scale)
            {
                _trans.localPosition = pos;
                _trans.localRotation = rot;
                _trans.localScale = scale;
            }

            public void StopEmit()
            {
                if (_effectAnim)
                {
                    _effectAnim.Stop();
                }

                if (_particle)
                {
                    // withChildren true also stops child particle systems; Stop's default
                    // behaviour halts emission and lets existing particles live out their
                    // lifetime.
                    _particle.Stop(true);
                }
            }

            /// <summary>
            /// Goes through the owning Cache, which either parks the instance under the pool root
            /// or destroys it when the pool is full.
            /// </summary>
            public void Recycle()
            {
                _cache.Recycle(this);
            }

            /// <summary>
            /// An instance that went down with its parent's scene is already gone.
            /// </summary>
            public void DestroyObject()
            {
                if (_trans)
                {
                    Destroy(_trans.gameObject);
                }
            }
        }

        #endregion

        #region Cache

        /// <summary>
        /// Pool(MaxSize) starts with 4 slots and doubles 4, 8, up to 256, so the limit is reached
        /// exactly.
        /// </summary>
        private class Cache : Pool<Entity>
        {
            private const int MaxSize = 256;

            private readonly Transform _root;
            private readonly Transform _prefab;
            private readonly Info _info;

            private static bool TryCollectParticleInfo(GameObject prefab, ref Info info)
            {
                var particle = prefab.GetComponent<ParticleSystem>();
                if (particle != null)
                {
                    info.Loop = particle.main.loop;
                    info.Duration = particle.main.duration;
                    return true;
                }

                return false;
            }

            private static bool TryCollectEffectInfo(GameObject prefab, ref Info info)
            {
                var effect = prefab.GetComponent<EffectAnimator>();
                if (effect != null)
                {
                    info.Loop = effect.Loop;
                    info.Duration = effect.Duration;
                    return true;
                }

                return false;
            }

            private static Info ParseInfo(GameObject prefab)
            {
                var info = new Info();

                // A ParticleSystem on the root decides loop and duration; EffectAnimator is read
                // only when there is none.
                if (TryCollectParticleInfo(prefab, ref info)) return info;

                TryCollectEffectInfo(prefab, ref info);

                return info;
            }

            public Cache(Transform root, GameObject prefab) : base(MaxSize)
            {
                _root = root;
                _prefab = prefab.transform;
                _info = ParseInfo(prefab);
            }

            protected override Entity CreateInstance()
            {
                // The copy is created without a parent; a play call positions it right after Get.
                var trans = Instantiate(_prefab);
                return new Entity(this, trans, _info);
            }

            /// <summary>
            /// Past the 256 idle instances the pool keeps, the instance is destroyed.
            /// </summary>
            protected override void DestroyInstance(Entity entity)
            {
                entity.DestroyObject();
            }

            public override bool Recycle(Entity entity)
            {
                // Only a kept instance is moved under the inactive root; one over the limit was
                // already handed to DestroyInstance.
                if (!base.Recycle(entity)) return false;

                entity.SetParent(_root);

                return true;
            }
        }

        #endregion
    }
}
