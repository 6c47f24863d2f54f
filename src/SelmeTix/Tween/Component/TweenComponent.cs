using UnityEngine;

namespace SelmeTix.Tween.Component
{
    /// <summary>
    /// A part of a TweenPrefab: applies the eased t in [0, 1] to its object.
    /// </summary>
    public abstract class TweenComponent : MonoBehaviour
    {
        public abstract void UpdateTween(float t);
    }
}
