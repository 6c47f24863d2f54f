/*
 * Flies effects along straight lines. Each Emit takes a pooled Entity, turns its carrier transform
 * from start toward end, attaches the effect to the carrier and plays a one-dimensional tween
 * whose output t places the carrier between the two points. When the tween ends, the entity stops
 * the effect, moves the carrier's first child to the carrier's parent and returns itself to the
 * pool, which then raises OnCompleteOne with the end point. Parent, curve and local mode live on
 * the pool and apply only to entities it creates afterwards.
 */
using UnityEngine;
using System;
using SelmeTix;
using SelmeTix.Algorithm;
using SelmeTix.Tween;

namespace ImmortalSword.Media
{
    /// <summary>
    /// 缓动特效，一般用于飞射物
    /// </summary>
    public class TweenEffect
    {   
        #region Entity 
        class Entity
        {
            private readonly TweenCache _cache;
            private readonly ITweenPlayer _player;
            private readonly Transform _carrier;
            private readonly bool _isLocal;
            private Vector3 _start;
            private Vector3 _end;
            /// <summary>
            /// Effect handle, reset to 0 when the flight completes.
            /// </summary>
            private uint _effectId;

            public Vector3 StartPoint { get { return _start; } }
            public Vector3 EndPoint { get { return _end; } }

            public Entity(Transform parent, TweenCache cache,
                          Func<float, float> curve, bool local)
            {
                _cache = cache;
                _isLocal = local;
                // The world or local position writer is picked once, so an entity's mode never
                // changes.
                if (local)
                    _player = SimpleTween.OneDimension(UpdateLocalPosition, curve, 0, false);
                else
                    _player = SimpleTween.OneDimension(UpdatePosition, curve, 0, false);
                // The player returned by Then, with OnComplete attached, is the one kept and
                // replayed on every Emit.
                _player = _player.Then(OnComplete);

                _carrier = new GameObject("Carrier").transform;
                // With worldPositionStays false the carrier takes its local pose relative to the
                // new parent.
                _carrier.SetParent(parent, false);
            }

            /// <summary>
            /// 修改载体的父级变换, 通常用于从对象池取出时修改
            /// </summary>
            /// <param name="parent"></param>
            public void SetParent(Transform parent)
            {
                _carrier.SetParent(parent, false);
            }

            private void UpdatePosition(float t)
            {
                // Unclamped so curves that overshoot 0..1 carry past the ends, e.g. t = 1.1 puts
                // the carrier 10% beyond end.
                _carrier.position = Vector3.LerpUnclamped(_start, _end, t);
            }

            private void UpdateLocalPosition(float t)
            {
                _carrier.localPosition = Vector3.LerpUnclamped(_start, _end, t);
            }

            public void Emit(uint id, Vector3 start, Vector3 end, 
                             float duration)
            {
                _start = start;
                _end = end;
                // 调整载体, 使乙方往自己的前面运动(这才是相对方向)
                var q = Quaternion.LookRotation(_end - _start, Vector3.back);
                if (_isLocal)
                    _carrier.localRotation = q;
                else
                    _carrier.rotation = q;

                // The effect is parented to the carrier so it follows the tweened position and
                // rotation.
                _effectId = Media.Effect.PlayOnParent(id, _carrier);
                _player.Play(false, duration);
            }

            private void OnComplete()
            {
                // 停止特效, 将子节点移到载体的父级下, 回收实例
                Effect.StopEmit(_effectId);
                _effectId = 0;
                // Only the first child moves; worldPositionStays true leaves it where the flight
                // ended while the carrier is reused.
                if (_carrier.childCount > 0)
                    _carrier.GetChild(0).SetParent(_carrier.parent, true);
                // Returning to the pool is what raises OnCompleteOne, through TweenCache.Recycle.
                _cache.Recycle(this);
            }

            public void Release()
            {
                // Called when the pool destroys an entity; removes its carrier GameObject.
                UnityEngine.Object.Destroy(_carrier.gameObject);
            }
        }
        #endregion

        class TweenCache : Pool<Entity>
        {
            /// <summary>
            /// Fixed at construction, so every entity from this pool shares one position mode.
            /// </summary>
            private readonly bool _local;
            private Transform _parent;
            private Func<float, float> _curve;

            /// <summary>
            /// 当一个实例运动完成并被回收时触发
            /// </summary>
            public event Action<Vector3> OnCompleteOne;

            public TweenCache(Transform parent, Func<float, float> curve, bool local)
            {
                _parent = parent;
                _curve = curve;
                _local = local;
            }

            /// <summary>
            /// Only entities created after this call use the new parent; pooled ones keep theirs.
            /// </summary>
            public void SetParent(Transform parent)
            {
                _parent = parent;
            }

            /// <summary>
            /// Only entities created after this call use the new curve.
            /// </summary>
            public void SetCurve(Func<float, float> curve)
            {
                _curve = curve;
            }

            protected override Entity CreateInstance()
            {
                return new Entity(_parent, this, _curve, _local);
            }

            protected override void DestroyInstance(Entity inst)
            {
                inst.Release();
            }

            public override bool Recycle(Entity entity)
            {
                // The event is raised after the base recycle and whatever it returns, with the
                // entity's end point.
                var recycle = base.Recycle(entity);
                if (OnCompleteOne != null)
                    OnCompleteOne(entity.EndPoint);
                return recycle;
            }
        }

        /// <summary>
        /// 当一个实例运动完成并被回收时触发
        /// </summary>
        public event Action<Vector3> OnCompleteOne
        {
            // Handlers attach directly to the pool's event.
            add { _cache.OnCompleteOne += value; }
            remove { _cache.OnCompleteOne -= value; }
        }
        private readonly TweenCache _cache;

        /// <summary>
        /// 特效缓存
        /// </summary>
        /// <param name="parent">父级, 无父级时赋 null</param>
        /// <param name="curve">运动曲线</param>
        /// <param name="isLocal"> 相对父级的局部坐标系（仅当存在父级时有效）</param>
        public TweenEffect(Transform parent, Func<float, float> curve, bool isLocal)
        {
            _cache = new TweenCache(parent, curve, isLocal);
        }

        /// <summary>
        /// 设置父级
        /// </summary>
        public void SetParent(Transform parent)
        {
            _cache.SetParent(parent);
        }

        /// <summary>
        /// 设置特效曲线
        /// </summary>
        public void SetCurve(Func<float, float> curve)
        {
            _cache.SetCurve(curve);
        }

        public void Emit(uint id, Vector3 start, Vector3 end, float duration)
        {
            // A reused entity keeps whatever parent it had last, including one set through the
            // other Emit overload.
            _cache.Get().Emit(id, start, end, duration);
        }

        public void Emit(uint id, Transform parent, Vector3 start, Vector3 end, float duration)
        {
            var e = _cache.Get();
            // Reparents the carrier before emitting, so start and end are applied relative to this
            // parent when the pool is in local mode.
            e.SetParent(parent);
            e.Emit(id, start, end, duration);
        }

        public void Clear()
        {
            _cache.Clear();
        }
    }
}
