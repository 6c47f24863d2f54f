/*
 * Buff for monsters: while active it passes true to the monster's UseHitHurt. On removal it passes
 * false and sets the monster's parent HP to zero. Targets that are not monsters are ignored.
 */
using ImmortalSword.Battle.Enemy;

namespace ImmortalSword.Battle.Buff
{
    public class ReviveBuff : BasicBuff
    {
        #region BasicBuff

        public override BuffType Type => BuffType.Revive;

        protected override void OnEnable(IBuffTarget target)
        {
            if (target is MonsterUnit monsterUnit)
            {
                monsterUnit.UseHitHurt(true);
            }
        }

        protected override void OnDisable(IBuffTarget target)
        {
            if (target is MonsterUnit monsterUnit)
            {
                monsterUnit.UseHitHurt(false);
                monsterUnit.SetParentHp(0);
            }
        }
        #endregion
    }
}
