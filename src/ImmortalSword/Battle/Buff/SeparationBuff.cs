/*
 * Buff that adds a separation to the immortal while it is active, using its configured percentage
 * as a fraction. On removal it reports its id and removes the separation.
 */
using ImmortalSword.Media;
using UnityEngine;

namespace ImmortalSword.Battle.Buff
{
    public class SeparationBuff : BasicBuff
    {
        private uint _effect;
        private int _buffId;
        private int _damageRatio;

        public override BuffType Type => BuffType.Separation;

        protected override void OnInitial(int arg0, int arg1)
        {
            _damageRatio = arg0;
            _buffId = arg1;
        }

        protected override void OnEnable(IBuffTarget target)
        {
            // arg0 is a percent, so 40 becomes 0.4.
            BattleSystem.Immortal.AddSeparation(_damageRatio * 0.01f);
        }

        protected override void OnDisable(IBuffTarget target)
        {
            BattleSystem.OnBuffDisable(_buffId);
            BattleSystem.Immortal.RemoveSeparation();
        }
    }
}
