/*
 * Disables a monster's feature whatever its type and plays a seal effect. On disable it re-enables
 * the feature and stops the effect.
 */
using System;
using ImmortalSword.Battle.Enemy;

namespace ImmortalSword.Battle.Buff
{
    public class SealBuff : BasicBuff
    {
        private static readonly int EffectHash = Game.EffectPlayer.StringToHash("seal");
        private uint _effect;
        
        public override BuffType Type => BuffType.Seal;

        protected override void OnEnable(IBuffTarget target)
        {
            if (target is MonsterUnit monster)
            {
                monster.SetFeatureEnable(false);
                _effect = Game.EffectPlayer.PlayRune(EffectHash, monster.transform);
            }
        }

        protected override void OnDisable(IBuffTarget target)
        {
            if (target is MonsterUnit monster)
            {
                monster.SetFeatureEnable(true);
            }
            // For a uint handle, != 0 means the same as the > 0 test the other buffs use.
            if (_effect != 0)
            {
                Game.EffectPlayer.Stop(_effect);
                _effect = 0;
            }
        }
    }
}
