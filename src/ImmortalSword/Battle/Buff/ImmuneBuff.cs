/*
 * Buff that only declares the Immune type; enabling and disabling it change nothing here.
 */
namespace ImmortalSword.Battle.Buff
{
    public class ImmuneBuff : BasicBuff
    {
        public override BuffType Type => BuffType.Immune;
        protected override void OnEnable(IBuffTarget target)
        {
        }

        protected override void OnDisable(IBuffTarget target)
        {
        }
    }
}
