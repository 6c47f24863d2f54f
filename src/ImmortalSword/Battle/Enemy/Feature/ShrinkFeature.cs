/*
 * Shrinks a monster as it is hurt. From spawn, each hurt event is counted and ScaleRate moves from
 * 1 toward a minimum of 0.5. Enabling and disabling both reset the scale and counter, and they
 * subscribe or unsubscribe the same cached delegate.
 */
using System;
using UnityEngine;

namespace ImmortalSword.Battle.Enemy.Feature
{
    public class ShrinkFeature : MonsterFeature
    {
        /// <summary>
        /// Cached once so that -= removes the same delegate instance that += added.
        /// </summary>
        private readonly Action<int> _onHurting;
        private int HurtCount;
        private float minRate;
        private int OnceRate => Data.trigger_time_1;
        private int OnceCount => Data.value_1;
        protected override ITriggerRule TriggerRule => PresetTrigger.SpawnTrigger;

        public ShrinkFeature()
        {
            _onHurting = OnHurting;
            minRate = 0.5f;
            HurtCount = 0;
        }

        private void OnHurting(int damage)
        {
            ++HurtCount;
            float rate = OnceRate / 100f;
            // A zero value_1 would divide by zero below, so the hit is counted but the scale is
            // left unchanged.
            if (OnceCount == 0)
            {
                Debug.LogError($"ShrinkFeature TriggerTime1 can't be zero");
                return;
            }

            // Integer division, so the shrink moves in steps. With value_1 3, counts 1 and 2 give
            // 0 and count 3 gives 1; with trigger_time_1 50, the size becomes Lerp(1, 0.5, 0.5) =
            // 0.75. Mathf.Lerp clamps t, so the size never goes below 0.5.
            float scaleRate = HurtCount / OnceCount;
            float size = Mathf.Lerp(1, minRate, scaleRate * rate);
            MonsterUnit.ScaleRate = size;
        }

        #region GameFeature

        protected override void OnEnable()
        {
            MonsterUnit.ScaleRate = 1f;
            MonsterUnit.OnHurting += _onHurting;
            HurtCount = 0;
        }

        protected override void OnDisable()
        {
            MonsterUnit.ScaleRate = 1f;
            MonsterUnit.OnHurting -= _onHurting;
            HurtCount = 0;
        }

        #endregion
    }
}
