/*
 * Raises OnTrigger when a 2D collider enters this object's trigger, but only for colliders whose
 * layer is in the configured mask.
 */
using System;
using UnityEngine;

namespace SelmeTix.Unity
{
    /// <summary>
    /// 进入Trigger事件监听器。
    /// </summary>
    [RequireComponent(typeof(Collider2D))]
    [RequireComponent(typeof(Rigidbody2D))]
    public class EnterTrigger2D : MonoBehaviour
    {
        /// <summary>
        /// 当触发Trigger事件时调用。
        /// </summary>
        public event Action<Collider2D> OnTrigger;

        /// <summary>
        /// Defaults to no layers, so nothing is reported until the mask is set in the inspector or
        /// through SetLayerMask.
        /// </summary>
        [SerializeField]
        private LayerMask layerMask = 0;

        /// <summary>
        /// 设置监听的Layer。
        /// </summary>
        /// <param name="mask">监听的Layer列表</param>
        public void SetLayerMask(LayerMask mask)
        {
            this.layerMask = mask;
        }

        /// <summary>
        /// 监听Trigger事件。
        /// </summary>
        /// <param name="other">碰撞体</param>
        private void OnTriggerEnter2D(Collider2D other)
        {
            var layer = other.gameObject.layer;
            // Tests the collider's layer bit; for layer 8 the bit is 256.
            if (((1 << layer) & this.layerMask.value) == 0)
            {
                return;
            }

            this.OnTrigger?.Invoke(other);
        }
    }
}
