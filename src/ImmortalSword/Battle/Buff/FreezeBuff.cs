/*
 * Plays a frozen effect on a monster. If the monster's feature is Treat or Recovery, the buff also
 * disables that feature until the buff itself is disabled.
 */
using ImmortalSword.Battle.Enemy;
using ImmortalSword.Battle.Enemy.Feature;

namespace ImmortalSword.Battle.Buff
{
    public class FreezeBuff : BasicBuff
    {
        private static readonly int EffectHash = Game.EffectPlayer.StringToHash("frozen");
        private uint _effect;
        
        public override BuffType Type => BuffType.Freeze;

        protected override void OnEnable(IBuffTarget target)
        {
            if (!(target is MonsterUnit monster))
            {
                return;
            }

            _effect = Game.EffectPlayer.PlayRune(EffectHash, monster.transform);
            // Monsters with any other feature type keep their feature running while frozen.
            if (monster.FeatureType == FeatureType.Treat || monster.FeatureType == FeatureType.Recovery)
            {
                monster.SetFeatureEnable(false);
            }
        }
        
        protected override void OnDisable(IBuffTarget target)
        {
            // The effect is stopped whatever the target is. The handle is reset so that a later
            // disable does not stop it again.
            if (_effect > 0)
            {
                Game.EffectPlayer.Stop(_effect);
                _effect = 0;
            }
            if (target is MonsterUnit monster)
            {
                if (monster.FeatureType == FeatureType.Treat || monster.FeatureType == FeatureType.Recovery)
                {
                    monster.SetFeatureEnable(true);
                }
            }
        }
    }
}
