/*
 * Gives a monster the Shield border and plays a shield effect, and restores the Normal border and
 * stops the effect on disable.
 */
using ImmortalSword.Battle.Enemy;
using ImmortalSword.Battle.Player;

namespace ImmortalSword.Battle.Buff
{
    public class ShieldBuff : BasicBuff
    {
        private uint _effect;
        private static readonly int EffectHash = Game.EffectPlayer.StringToHash("shield");

        public override BuffType Type => BuffType.Shield;

        protected override void OnEnable(IBuffTarget target)
        {
            if (target is MonsterUnit monster)
            {
                // Under AddRule, a Burn arriving while Shield is present is rejected, and a Shield
                // arriving removes any existing Burn.
                monster.SetBorderType(BorderType.Shield);
                _effect = Game.EffectPlayer.PlayRune(EffectHash, monster.transform);
            }
        }

        protected override void OnDisable(IBuffTarget target)
        {
            if (target is MonsterUnit monster)
            {
                monster.SetBorderType(BorderType.Normal);
            }

            if (_effect > 0)
            {
                Game.EffectPlayer.Stop(_effect);
                _effect = 0;
            }
        }
    }
}
