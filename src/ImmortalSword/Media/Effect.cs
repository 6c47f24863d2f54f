/*
 * Pools and plays visual effects by effect id and returns a handle that callers use to move, stop
 * or fade an effect. A scene singleton keeps one pool per loaded effect id, a map from live handle
 * to entity, the set of ids whose assets are loading, and a timeout monitor that recycles
 * non-looping effects once their duration has passed. If an effect's asset is not pooled yet, a
 * play still returns at once, with a placeholder entity that only records parent and pose. A
 * coroutine then loads the asset, swaps in a real pooled instance under the same handle and plays
 * it. Handles start at 1 and only grow, so 0 is never handed out.
 */
using System;
using System.Collections.Generic;
using ImmortalSword.Asset;
using SelmeTix.Algorithm;
using SelmeTix.Time;
using SelmeTix.Unity;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ImmortalSword.Media
{
    public class Effect : StaticBehaviour<Effect>
    {
        /// <summary>
        /// Starting capacity given to the timeout monitor.
        /// </summary>
        private const int InitMonitorSize = 128;
        private const float RecycleInterval = 1.0f;

        private Transform _trans;
        /// <summary>
        /// One pool per effect id, added only after that id's asset has loaded.
        /// </summary>
        private Dictionary<uint, Cache> _cacheMap;
        /// <summary>
        /// Live entities by handle, holding both real and placeholder entities; an entity leaves
        /// the map when it is recycled.
        /// </summary>
        private Dictionary<uint, IEntity> _entityMap;
        /// <summary>
        /// Effect ids with a LoadAndCache in flight, so a second request for the same id waits
        /// instead of loading again.
        /// </summary>
        private HashSet<uint> _loadingHash;
        private VicariousCache _vicariousCache;
        private TimeoutMonitor<uint> _monitor;
        /// <summary>
        /// Next handle to give out; it starts at 1 and only grows.
        /// </summary>
        private uint _nextId;

        #region Static Access

        public static void Preheat(uint id, int amount)
        {
            Inst.PreheatInternal(id, amount);
        }

        public static uint PlayOnWorld(uint id, Vector3 pos, Quaternion rot, Vector3 scale)
        {
            return Inst.PlayInternal(id, null, ref pos, ref rot, ref scale);
        }

        public static uint PlayOnWorld(uint id, Vector3 pos, Quaternion rot)
        {
            var scale = Vector3.one;
            return Inst.PlayInternal(id, null, ref pos, ref rot, ref scale);
        }

        public static uint PlayOnWorld(uint id, Vector3 pos)
        {
            var rot = Quaternion.identity;
            var scale = Vector3.one;
            return Inst.PlayInternal(id, null, ref pos, ref rot, ref scale);
        }

        public static uint PlayOnWorld(uint id)
        {
            var pos = Vector3.zero;
            var rot = Quaternion.identity;
            var scale = Vector3.one;
            return Inst.PlayInternal(id, null, ref pos, ref rot, ref scale);
        }

        public static uint PlayOnParent(uint id, Transform parent, Vector3 pos, Quaternion rot, Vector3 sca)
        {
            return Inst.PlayInternal(id, parent, ref pos, ref rot, ref sca);
        }

        public static uint PlayOnParent(uint id, Transform parent, Vector3 pos, Quaternion rot)
        {
            var sca = Vector3.one;
            return Inst.PlayInternal(id, parent, ref pos, ref rot, ref sca);
        }

        public static uint PlayOnParent(uint id, Transform parent, Vector3 pos)
        {
            var rot = Quaternion.identity;
            var sca = Vector3.one;
            return Inst.PlayInternal(id, parent, ref pos, ref rot, ref sca);
        }

        public static uint PlayOnParent(uint id, Transform parent)
        {
            var pos = Vector3.zero;
            var rot = Quaternion.identity;
            var sca = Vector3.one;
            return Inst.PlayInternal(id, parent, ref pos, ref rot, ref sca);
        }

        /// <summary>
        /// Uniform scale at the parent's origin with no rotation: a scale of 2 gives (2,2,2).
        /// </summary>
        public static uint PlayOnParent(uint id, Transform parent, float scale)
        {
            var pos = Vector3.zero;
            var rot = Quaternion.identity;
            var sca = Vector3.one * scale;
            return Inst.PlayInternal(id, parent, ref pos, ref rot, ref sca);
        }

        /// <summary>
        /// Sets the parent and a local pose; an unknown or already stopped handle is ignored.
        /// </summary>
        public static void UpdateDimension(uint id, Transform parent, Vector3 pos, Quaternion rot, Vector3 sca)
        {
            Inst.UpdateDimensionInternal(id, parent, ref pos, ref rot, ref sca);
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
        #region MonoBehaviour

        protected override void Awake()
        {
            base.Awake();

            _trans = transform;
            _cacheMap = new Dictionary<uint, Cache>();
            _entityMap = new Dictionary<uint, IEntity>();
            _loadingHash = new HashSet<uint>();
            _vicariousCache = new VicariousCache();
            // StopInternal is the monitor's callback, so an expired handle is recycled exactly
            // like an explicit Stop.
            _monitor = new TimeoutMonitor<uint>(InitMonitorSize, RecycleInterval, StopInternal);
            _nextId = 1;
            // The object is deactivated, so pooled instances parented under it stay inactive until
            // they are moved out.
            gameObject.SetActive(false);
        }

        #endregion
        #region Private Methods - Generate & Recycle

        private System.Collections.IEnumerator LoadAndCache(uint id, int preheat)
        {
            // Marked before the first yield, so plays and preheats of the same id during the load
            // start no second load.
            _loadingHash.Add(id);

            var res = ImmortalSword.Data.Repository.Effect.Get(id);
            var task = Loader.LoadEffect(res);
            yield return task;

            var cache = new Cache(_trans, task.Value);
            if (preheat > 0)
                cache.Preheat(preheat);

            // Dictionary.Add throws if a pool for the id already exists; callers start this only
            // when the id is neither cached nor loading.
            _cacheMap.Add(id, cache);
            // Cleared only after the pool is in the map, so a WaitingLoad that sees the id gone
            // will find its pool.
            _loadingHash.Remove(id);
        }

        private System.Collections.IEnumerator WaitingLoad(uint id)
        {
            // Checks again on each resumption until LoadAndCache removes the id.
            while (_loadingHash.Contains(id))
                yield return null;
        }

        private System.Collections.IEnumerator LoadAndPlay(uint effectId, uint entityId)
        {
            // 请求播放时，特效没有加载。缓存中没有找到该资源id时，它可能由于正在加载；否则，直接加载该特效
            if (_loadingHash.Contains(effectId))
                yield return WaitingLoad(effectId); // 等待特效加载完成
            else
                yield return LoadAndCache(effectId, 0); // 加载特效

            // 特效的加载可能需要一定时间，特效在加载初期可能已经被停止播放
            if (!_entityMap.TryGetValue(entityId, out var entity))
                yield break;

            // 排除非临时实体的情况，这种情况可能是特效加载过程中，发生了特效的停止播放
            if (!(entity is VicariousEntity takeEntity))
                yield break;

            // 获得特效的缓存
            if (!_cacheMap.TryGetValue(effectId, out var cache))
                yield break;

            // 获取正式的实体，赋值原有的效果维度
            entity = cache.Get();
            // The real instance takes over the placeholder's handle, so the id the caller already
            // holds stays valid.
            entity.Id = takeEntity.Id;

            // No parent is a world play: the pooled instance leaves the inactive cache root.
            entity.SetParent(takeEntity.Parent);

            // Replays whichever pose call the placeholder got last: local when it was played on a
            // parent, world otherwise.
            if (takeEntity.IsLocal)
                entity.SetLocalPose(ref takeEntity.Pos, ref takeEntity.Rot, ref takeEntity.Sca);
            else
                entity.SetPose(ref takeEntity.Pos, ref takeEntity.Rot, ref takeEntity.Sca);

            // 记录带有时间的特效，并播放
            if (!entity.Loop) _monitor.Add(entity.Id, entity.Duration);
            // The placeholder reports Loop as true and was never monitored, so a non-looping
            // effect's timeout starts only here, at real play.
            entity.Play();

            // 回收临时实体，更新实体到正式实体
            RecycleEntity(takeEntity);
            // RecycleEntity removed the placeholder's handle from the map just above; adding the
            // real entity under the same key before that would throw.
            _entityMap.Add(entity.Id, entity);
        }

        /// <summary>
        /// When the asset is still unknown a load starts that preheats on finish; a call during a
        /// load of the same id starts no second one.
        /// </summary>
        public void PreheatInternal(uint id, int amount)
        {
            // 加载的资源已经被缓存，直接预加载
            if (_cacheMap.TryGetValue(id, out var cache))
            {
                cache.Preheat(amount);
                return;
            }

            if (_loadingHash.Contains(id))
                return;

            Timer.SetCoroutine(LoadAndCache(id, amount));
        }

        private IEntity GetEntity(uint id)
        {
            IEntity entity;
            // A known pool supplies a real instance; otherwise a placeholder stands in until the
            // asset is loaded.
            if (_cacheMap.TryGetValue(id, out var pool))
                entity = pool.Get();
            else
                entity = _vicariousCache.Get();

            // Handles are unique for the life of this component: the first play gets 1, the next
            // 2, and so on.
            entity.Id = _nextId++;
            _entityMap.Add(entity.Id, entity);
            return entity;
        }

        private void RecycleEntity(IEntity entity)
        {
            // Removed from the map before recycling, so later Stop or UpdateDimension calls with
            // this handle do nothing.
            _entityMap.Remove(entity.Id);
            entity.Recycle();
        }

        #endregion
        #region Private Methods - Play & Stop

        /// <summary>
        /// Returns the handle at once, whether or not the asset is loaded, after first letting
        /// expired effects go back to their pools.
        /// </summary>
        private uint PlayInternal(uint id, Transform parent, ref Vector3 pos, ref Quaternion rot, ref Vector3 sca)
        {
            // 监控特效的播放，在必要的时候停止播放
            _monitor.CheckTimeouts();

            // 从实体池获得实体
            var entity = GetEntity(id);

            // 设置特效的维度属性
            if (parent != null)
            {
                entity.SetParent(parent);
                entity.SetLocalPose(ref pos, ref rot, ref sca);
            }
            else
            {
                // With no parent the object is detached to the scene root and placed by its world
                // pose.
                entity.SetParent(null);
                entity.SetPose(ref pos, ref rot, ref sca);
            }

            // 记录带有时间的特效
            if (!entity.Loop) _monitor.Add(entity.Id, entity.Duration);

            // 播放特效
            if (entity.Loaded)
                entity.Play();
            else
                Timer.SetCoroutine(LoadAndPlay(id, entity.Id));

            return entity.Id;
        }

        private void UpdateDimensionInternal(uint id, Transform parent, ref Vector3 locPos, ref Quaternion locRot, ref Vector3 locScale)
        {
            if (!_entityMap.TryGetValue(id, out var entity))
                return;

            // The pose is always treated as local to the given parent, even for an effect first
            // played on the world.
            entity.SetParent(parent);
            entity.SetLocalPose(ref locPos, ref locRot, ref locScale);
        }

        private void StopInternal(uint id)
        {
            // Unknown handles, including ones already timed out, are ignored, so stopping twice
            // does nothing the second time.
            if (_entityMap.TryGetValue(id, out var entity))
                RecycleEntity(entity);
        }

        private void StopAllInternal()
        {
            // Expires every monitored id, then stops the looping effects, which have no timeout.
            _monitor.ForceAllTimeout();
            // The values are copied first because RecycleEntity removes from _entityMap, which
            // must not change while it is being enumerated.
            foreach (var entity in new List<IEntity>(_entityMap.Values))
                RecycleEntity(entity);
        }

        private void StopEmitInternal(uint id)
        {
            if (!_entityMap.TryGetValue(id, out var entity))
                return;

            // On a placeholder this does nothing.
            entity.StopEmit();

            // A looping effect had no timeout until now; it gets one of its Duration so it is
            // recycled after that long. A non-looping effect already got its timeout at play.
            if (entity.Loop)
                _monitor.Add(entity.Id, entity.Duration);
        }

        /// <summary>
        /// Destroys every live effect, drops every pool and live entity, then destroys all pooled
        /// objects parented under this transform; ids handed out earlier become unknown.
        /// </summary>
        private void ClearInternal()
        {
            // Only real entities own a GameObject; the as-cast skips placeholders.
            foreach (var entity in _entityMap.Values)
                (entity as Entity)?.DestroyObject();
            _cacheMap.Clear();
            _entityMap.Clear();
            _monitor.Clear();

            // Destroy is deferred to the end of the frame, so childCount stays the same while this
            // loop runs.
            for (var i = _trans.childCount - 1; i >= 0; --i)
                Destroy(_trans.GetChild(i).gameObject);
        }

        #endregion
        #region Inner Class

        /// <summary>
        /// 临时实体类，用于在资源不一定存在时使用
        /// </summary>
        private class VicariousEntity : IEntity
        {
            private readonly VicariousCache _cache;
            private Transform _parent;
            private Vector3 _pos;
            private Quaternion _rot;
            private Vector3 _sca;
            /// <summary>
            /// True when the last pose call was SetLocalPose.
            /// </summary>
            private bool _local;


            public uint Id { get; set; }
            public bool IsLocal => _local;
            public Transform Parent => _parent;
            /// <summary>
            /// Ref returns let LoadAndPlay pass the stored pose straight into the real entity's ref
            /// pose methods.
            /// </summary>
            public ref Vector3 Pos => ref _pos;
            public ref Quaternion Rot => ref _rot;
            public ref Vector3 Sca => ref _sca;

            public VicariousEntity(VicariousCache cache)
            {
                _cache = cache;
            }

            #region Releative For Take

            /// <summary>
            /// Loaded false sends PlayInternal to LoadAndPlay, and Loop true keeps the placeholder
            /// out of the timeout monitor at play.
            /// </summary>
            public bool Loaded => false;
            public bool Loop => true;
            public float Duration => 0;

            public void SetParent(Transform parent)
            {
                _parent = parent;
            }

            public void SetPose(ref Vector3 pos, ref Quaternion rot, ref Vector3 sca)
            {
                _pos = pos;
                _rot = rot;
                _sca = sca;
                _local = false;
            }

            public void SetLocalPose(ref Vector3 pos, ref Quaternion rot, ref Vector3 sca)
            {
                _pos = pos;
                _rot = rot;
                _sca = sca;
                _local = true;
            }

            public void Play()
            {
            }

            public void StopEmit()
            {
            }

            #endregion
            #region Recycle

            public void Recycle()
            {
                _cache.Recycle(this);
            }

            #endregion
        }

        /// <summary>
        /// Pool of placeholders; each is created bound to this pool, so its Recycle returns it
        /// here.
        /// </summary>
        private class VicariousCache : Pool<VicariousEntity>
        {
            protected override VicariousEntity CreateInstance()
            {
                return new VicariousEntity(this);
            }
        }

        /// <summary>
        /// 基础实体类，用于记录持久实体的属性和方法
        /// </summary>
        private class Entity : IEntity
        {
            private readonly Cache _cache;
            private readonly Transform _trans;
            private readonly Info _info;
            private readonly EffectAnimator _effectAnim;
            /// <summary>
            /// Either component may be missing, and each use checks for null.
            /// </summary>
            private readonly ParticleSystem _particle;


            public uint Id { get; set; }

            public Entity(Cache cache, Transform trans, Info info)
            {
                _cache = cache;
                _trans = trans;
                _info = info;

                _effectAnim = trans.GetComponent<EffectAnimator>();
                _particle = trans.GetComponent<ParticleSystem>();
            }

            #region Realatives

            public bool Loaded => true;
            public bool Loop => _info.Loop;
            public float Duration => _info.Duration;

            public void SetParent(Transform parent)
            {
                // worldPositionStays is false, so the object keeps its local values under the new
                // parent rather than its world placement.
                _trans.SetParent(parent, false);
            }

            public void SetPose(ref Vector3 pos, ref Quaternion rot, ref Vector3 sca)
            {
                // Scale is always set as local scale, even in the world pose.
                _trans.position = pos;
                _trans.rotation = rot;
                _trans.localScale = sca;
            }

            public void SetLocalPose(ref Vector3 pos, ref Quaternion rot, ref Vector3 sca)
            {
                _trans.localPosition = pos;
                _trans.localRotation = rot;
                _trans.localScale = sca;
            }

            public void Play()
            {
                // Only the EffectAnimator gets an explicit play call; no particle system is
                // started here.
                if (_effectAnim != null)
                    _effectAnim.Play();
            }

            public void StopEmit()
            {
                if (_effectAnim != null)
                    _effectAnim.Stop();

                if (_particle != null)
                    _particle.Stop(true);
            }

            #endregion
            #region Cache

            public void Recycle()
            {
                _cache.Recycle(this);
            }

            /// <summary>
            /// An instance that went down with its parent's scene is already gone.
            /// </summary>
            public void DestroyObject()
            {
                // Unity's bool conversion of the Transform is false once the object has been
                // destroyed.
                if (_trans)
                    Destroy(_trans.gameObject);
            }

            #endregion
        }

        /// <summary>
        /// 实体缓存，实体只管理自身，其他的获取交给缓存
        /// </summary>
        private class Cache : Pool<Entity>
        {
            /// <summary>
            /// Pool capacity passed to the base Pool.
            /// </summary>
            private const int MaxSize = 256;

            private readonly Transform _root;
            private readonly Transform _prefab;
            private readonly Info _info;
            
            /// <summary>
            /// Particle settings come first: ParseInfo reads an EffectAnimator only when the prefab
            /// root has no ParticleSystem.
            /// </summary>
            private static bool TryCollectParticleInfo(GameObject prefab, ref Info info)
            {
                var particle = prefab.GetComponent<ParticleSystem>();
                if (particle == null)
                    return false;

                var main = particle.main;
                info.Loop = main.loop;
                info.Duration = main.duration;
                return true;
            }

            private static bool TryCollectEffectInfo(GameObject prefab, ref Info info)
            {
                var anim = prefab.GetComponent<EffectAnimator>();
                if (anim == null)
                    return false;

                info.Loop = anim.Loop;
                info.Duration = anim.Duration;
                return true;
            }

            private static Info ParseInfo(GameObject prefab)
            {
                var info = new Info();

                if (TryCollectParticleInfo(prefab, ref info))
                {
                    return info;
                }
                
                if (TryCollectEffectInfo(prefab, ref info))
                {
                    return info;
                }
                
                // With neither component the info stays at its defaults, not looping with Duration
                // 0, so every play is monitored with a zero duration.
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
                var trans = Instantiate(_prefab);
                return new Entity(this, trans, _info);
            }

            /// <summary>
            /// Beyond MaxSize of 256 the pool keeps no more: the object is destroyed.
            /// </summary>
            protected override void DestroyInstance(Entity entity)
            {
                entity.DestroyObject();
            }

            /// <summary>
            /// Only a recycle the base pool accepts moves the object back under the cache root.
            /// </summary>
            public override bool Recycle(Entity entity)
            {
                var result = base.Recycle(entity);
                // The object goes back under the inactive cache root only when the base pool keeps
                // it.
                if (result)
                    entity.SetParent(_root);

                return result;
            }
        }
        private interface IEntity
        {
            uint Id { get; set; }
            bool Loaded { get; }
            bool Loop { get; }
            float Duration { get; }

            void SetParent(Transform parent);
            void SetPose(ref Vector3 pos, ref Quaternion rot, ref Vector3 sca);
            void SetLocalPose(ref Vector3 pos, ref Quaternion rot, ref Vector3 sca);
            void Play();
            void StopEmit();
            void Recycle();
        }
        #endregion
        #region Other

        private struct Info
        {
            public bool Loop;
            public float Duration;
        }

        #endregion

    }
}
