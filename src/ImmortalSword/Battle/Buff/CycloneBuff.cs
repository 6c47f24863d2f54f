/*
 * Switches a monster's rotation on while the buff is enabled and off when it is disabled, and
 * leaves any other target alone.
 */
using ImmortalSword.Battle.Enemy;

namespace ImmortalSword.Battle.Buff
{
    public class CycloneBuff : BasicBuff
    {
        public override BuffType Type => BuffType.Cyclone;

        protected override void OnEnable(IBuffTarget target)
        {
            if (target is MonsterUnit monster)
            {
                monster.SetRotate(true);
            }
        }

        protected override void OnDisable(IBuffTarget target)
        {
            if (target is MonsterUnit monster)
            {
                monster.SetRotate(false);
            }
        }
    }
}
