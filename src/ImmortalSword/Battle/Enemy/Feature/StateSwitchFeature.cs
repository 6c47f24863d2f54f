/*
 * Every round_time_1 rounds, toggles the monster between normal and shielded by adding or removing
 * the Shield buff, with a countdown on the round label. Disabling or releasing while shielded
 * removes the shield, so the feature's shield is not left on.
 */
using ImmortalSword.Battle.Buff;
using UnityEngine;

namespace ImmortalSword.Battle.Enemy.Feature
{
    /// <summary>
    /// 状态切换
    /// 1：普通状态与免疫状态：每[3]轮切换一次。[免疫状态]会免疫一切伤害与非位移类效果。
    /// </summary>
    public class StateSwitchFeature : MonsterFeature
    {
        private int _roundCount;
        /// <summary>
        /// True means this feature has no Shield buff applied.
        /// </summary>
        private bool _hurtEnable;

        protected override ITriggerRule TriggerRule => PresetTrigger.RoundTrigger;

        protected override void OnInitial()
        {
            var scale = new Vector3(0.75f, 0.75f, 1f);
            MonsterUnit.RoundNode.localScale = scale;
            _hurtEnable = true;
            _roundCount = 0;
            MonsterUnit.TxtRound.text = (Data.round_time_1 - _roundCount).ToString();
        }

        protected override void OnTrigger()
        {
            _roundCount++;
            MonsterUnit.TxtRound.text = (Data.round_time_1 - _roundCount).ToString();
            // e.g. with round_time_1 3 the labels read 2, then 1, and the third round toggles and
            // restarts the count.
            if (_roundCount < Data.round_time_1)
            {
                return;
            }

            _roundCount = 0;
            MonsterUnit.TxtRound.text = Data.round_time_1.ToString();
            if (_hurtEnable)
            {
                DisableHurt();
            }
            else
            {
                EnableHurt();
            }
        }

        private void EnableHurt()
        {
            _hurtEnable = true;
            MonsterUnit.RemoveBuff(BuffType.Shield);
        }

        private void DisableHurt()
        {
            _hurtEnable = false;
            MonsterUnit.AddBuff(BuffType.Shield);
        }

        protected override void OnDisable()
        {
            // Counting pauses while disabled because Trigger skips OnTrigger; after re-enabling,
            // the monster starts unshielded.
            if (_hurtEnable == false)
            {
                EnableHurt();
            }
        }

        protected override void OnRelease()
        {
            // Release calls OnDisable first, so by this point the shield is usually already gone.
            if (_hurtEnable == false)
            {
                EnableHurt();
            }
        }
    }
}
