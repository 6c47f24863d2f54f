/*
 * Damage-over-time buff for monsters. Each trigger deals arg0 percent of the monster's max HP.
 * While the buff is active it plays a fire effect, and it also turns off the monster's feature
 * when that feature is Alpha. On disable it restores the feature and stops the effect.
 */
using ImmortalSword.Battle.Damage;
using ImmortalSword.Battle.Enemy;
using ImmortalSword.Battle.Enemy.Feature;
using UnityEngine;

namespace ImmortalSword.Battle.Buff
{
    public class BurnBuff : BasicBuff
    {
        private static readonly int EffectHash = Game.EffectPlayer.StringToHash("fire");
        public override BuffType Type => BuffType.Burn;

        private float _bleedRatio;
        private uint _effect;
        
        protected override void OnInitial(int arg0, int arg1)
        {
            // For example, an arg0 of 20 gives a ratio of 0.2.
            _bleedRatio = arg0 / 100f;
        }

        protected override void OnEnable(IBuffTarget target)
        {
            if (!(target is MonsterUnit monster))
            {
                return;
            }
            _effect = Game.EffectPlayer.PlayRune(EffectHash, monster.transform);
            if (monster.FeatureType == FeatureType.Alpha)
            {
                monster.SetFeatureEnable(false);
            }
        }

        protected override void OnDisable(IBuffTarget target)
        {
            if (target is MonsterUnit monster && monster.FeatureType == FeatureType.Alpha)
            {
                monster.SetFeatureEnable(true);
            }

            // A handle of 0 means no effect is playing. Resetting the handle keeps a second
            // disable from stopping it again.
            if (_effect > 0)
            {
                Game.EffectPlayer.Stop(_effect);
                _effect = 0;
            }
        }

        protected override void OnTrigger(IBuffTarget target)
        {
            if (!(target is MonsterUnit monster))
            {
                return;
            }

            // The int cast truncates. MaxHp 1000 at 0.2 gives 200, and MaxHp 99 at 0.05 gives 4.
            int hurt = (int) (monster.MaxHp * _bleedRatio);
            BattleSystem.FightingRule.HurtMonster(monster, hurt);
        }
    }
}
