using UnityEngine;

namespace SelmeTix.Tween.Component
{
    /// <summary>
    /// Moves the object's local position from one point to another.
    /// </summary>
    public class TweenPosition : TweenComponent
    {
        [SerializeField] private Vector3 from;
        [SerializeField] private Vector3 to;

        public override void UpdateTween(float t)
        {
            transform.localPosition = Vector3.LerpUnclamped(from, to, t);
        }
    }
}
