using System;
using UnityEngine;
using SelmeTix.Algorithm;

namespace SelmeTix.Tween
{
    /// <summary>
    /// Flying effects: each Emit plays a prefab on a pooled carrier transform under the parent and
    /// moves the carrier from start to end (world space) along the curve. When the move ends the
    /// effect stops emitting, its instance stays where it landed (under the parent) and the carrier
    /// goes back to the pool.
    /// </summary>
    public class TweenEffect
    {
        #region Entity
        class Entity
        {
            private readonly TweenCache _cache;
            private readonly ITweenPlayer _player;
            private readonly Transform _carrier;
            private Vector3 _start;
            private Vector3 _end;
            private uint _effectId;

            public Entity(Transform parent, TweenCache cache, Func<float, float> curve)
            {
                _cache = cache;
                _player = SimpleTween.OneDimension(UpdatePosition, curve, 0, false).Then(OnComplete);

                _carrier = new GameObject("Carrier").transform;
                _carrier.SetParent(parent, false);
            }

            private void UpdatePosition(float t)
            {
                _carrier.position = Vector3.LerpUnclamped(_start, _end, t);
            }

            public void Emit(GameObject prefab, Vector3 start, Vector3 end, float duration)
            {
                _start = start;
                _end = end;
                // The carrier faces the way it flies, so the effect moves along its own forward.
                _carrier.rotation = Quaternion.LookRotation(_end - _start, Vector3.back);

                _effectId = Media.Effect.PlayOnParent(prefab, _carrier);
                _player.Play(false, duration);
            }

            private void OnComplete()
            {
                // The effect stops emitting; its instance moves to the carrier's parent, and the
                // carrier is recycled.
                Media.Effect.StopEmit(_effectId);
                _effectId = 0;
                if (_carrier.childCount > 0)
                    _carrier.GetChild(0).SetParent(_carrier.parent, true);
                _cache.Recycle(this);
            }

            public void Release()
            {
                UnityEngine.Object.Destroy(_carrier.gameObject);
            }
        }
        #endregion

        class TweenCache : Pool<Entity>
        {
            private Transform _parent;
            private Func<float, float> _curve;

            public TweenCache(Transform parent, Func<float, float> curve)
            {
                _parent = parent;
                _curve = curve;
            }

            public void SetParent(Transform parent)
            {
                _parent = parent;
            }

            public void SetCurve(Func<float, float> curve)
            {
                _curve = curve;
            }

            protected override Entity CreateInstance()
            {
                return new Entity(_parent, this, _curve);
            }

            protected override void DestroyInstance(Entity inst)
            {
                inst.Release();
            }
        }

        private readonly TweenCache _cache;

        /// <summary>
        /// parent may be null (carriers at the scene root); curve may be set later with SetCurve.
        /// Both apply to the carriers made after they are set.
        /// </summary>
        public TweenEffect(Transform parent, Func<float, float> curve)
        {
            _cache = new TweenCache(parent, curve);
        }

        public void SetParent(Transform parent)
        {
            _cache.SetParent(parent);
        }

        public void SetCurve(Func<float, float> curve)
        {
            _cache.SetCurve(curve);
        }

        public void Emit(GameObject prefab, Vector3 start, Vector3 end, float duration)
        {
            _cache.Get().Emit(prefab, start, end, duration);
        }

        /// <summary>
        /// Destroys the idle carriers.
        /// </summary>
        public void Clear()
        {
            _cache.Clear();
        }
    }
}
