/*
 * Gives a monster the BrokenShield border while the buff is active. Disabling sets the border to
 * Normal, not back to whatever it was before.
 */
using ImmortalSword.Battle.Enemy;
using ImmortalSword.Battle.Player;

namespace ImmortalSword.Battle.Buff
{
    public class IronBuff : BasicBuff
    {
        public override BuffType Type => BuffType.Iron;

        protected override void OnEnable(IBuffTarget target)
        {
            if (target is MonsterUnit monster)
            {
                monster.SetBorderType(BorderType.BrokenShield);
            }
        }

        protected override void OnDisable(IBuffTarget target)
        {
            if (target is MonsterUnit monster)
            {
                monster.SetBorderType(BorderType.Normal);
            }
        }
    }
}
