/*
 * Calls AddAlpha on a monster target when the buff is enabled and RemoveAlpha when it is disabled,
 * and ignores every other kind of target.
 */
using ImmortalSword.Battle.Enemy;

namespace ImmortalSword.Battle.Buff
{
    public class AlphaBuff : BasicBuff
    {
        public override BuffType Type => BuffType.Alpha;
        
        protected override void OnEnable(IBuffTarget target)
        {
            if (target is MonsterUnit monster)
            {
                monster.AddAlpha();
            }
        }

        protected override void OnDisable(IBuffTarget target)
        {
            if (target is MonsterUnit monster)
            {
                monster.RemoveAlpha();
            }
        }
    }
}
