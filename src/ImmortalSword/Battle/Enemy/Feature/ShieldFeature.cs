/*
 * Every interval of rounds, toggles a Shield buff on the monster: the first firing adds it, the
 * next removes it, and so on. _hurtEnable is true whenever this feature has no shield in place.
 */
using ImmortalSword.Battle.Buff;

namespace ImmortalSword.Battle.Enemy.Feature
{
    public class ShieldFeature : IntervalRoundsFeature
    {
        private bool _hurtEnable;

        protected override void OnInitial()
        {
            base.OnInitial();
            _hurtEnable = true;
        }

        #region GameFeature

        protected override void OnTriggerRound()
        {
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

        /// <summary>
        /// Disabling or releasing the feature removes a shield that is still in place, so the
        /// monster is not left shielded after the feature stops.
        /// </summary>
        protected override void OnDisable()
        {
            if (!_hurtEnable)
            {
                EnableHurt();
            }
        }

        protected override void OnRelease()
        {
            if (!_hurtEnable)
            {
                EnableHurt();
            }
        }
        #endregion
    }
}
