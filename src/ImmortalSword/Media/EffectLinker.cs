/*
 * Stretches an effect between two transforms. The linker plays an effect parented to itself. Each
 * frame, under the source, it turns its local z axis toward the destination and scales z to the
 * distance.
 */
using UnityEngine;

namespace ImmortalSword.Media
{
    public class EffectLinker : MonoBehaviour
    {
        private Transform _tranThis;
        private Transform _tranSrc;
        private Transform _tranDest;
        /// <summary>
        /// Effect handle; 0 means none, since Effect never hands out 0.
        /// </summary>
        private uint _effect;

        private void Awake()
        {
            _tranThis = transform;
        }

        public void Initial(uint effectId, Transform tranSrc, Transform tranDest)
        {
            _tranSrc = tranSrc;
            _tranDest = tranDest;
            _effect = Effect.PlayOnParent(effectId, _tranThis);
        }

        public void Release()
        {
            _tranSrc = null;
            _tranDest = null;
            if (_effect > 0)
            {
                Effect.Stop(_effect);
                _effect = 0;
            }
        }

        private void Update()
        {
            var vec = _tranDest.position - _tranSrc.position;
            var lPos = _tranSrc.InverseTransformVector(vec);
            
            // The linker sits under the source, so the source-local direction is its local rotation.
            _tranThis.localRotation = Quaternion.LookRotation(lPos, Vector3.back);
            // A source at (0,0,0) and a destination at (3,4,0) give a distance of 5, so the scale
            // is (1,1,5).
            _tranThis.localScale = new Vector3(1f, 1f,  vec.magnitude);
        }
    }
}
