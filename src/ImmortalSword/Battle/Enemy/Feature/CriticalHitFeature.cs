/*
 * Shows the WeakSpot border while enabled and restores the Normal border when disabled or
 * released.
 */
using UnityEngine;

namespace ImmortalSword.Battle.Enemy.Feature
{
    /// <summary>
    /// 弱点
    /// </summary>
    public class CriticalHitFeature : MonsterFeature
    {
        protected override void OnEnable()
        {
            MonsterUnit.SetBorderType(BorderType.WeakSpot);
        }

        protected override void OnDisable()
        {
            MonsterUnit.SetBorderType(BorderType.Normal);
        }
    }
}
