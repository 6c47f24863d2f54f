/*
 * Buff for Sword targets. The arg0 percentage becomes a reinforce ratio that is applied on enable
 * and reset to 0 on disable. The arg1 value is used directly as the effect hash that plays on the
 * sword.
 */
using ImmortalSword.Battle.Player;

namespace ImmortalSword.Battle.Buff
{
    public class ReinforceBuff : BasicBuff
    {
        public override BuffType Type => BuffType.Reinforce;

        private float _ratio;
        private int _effectHash;
        private uint _effect;
        
        protected override void OnInitial(int arg0, int arg1)
        {
            // For example, an arg0 of 150 gives a ratio of 1.5.
            _ratio = arg0 / 100f;
            _effectHash = arg1;
        }

        /// <summary>
        /// Inherit creates its copies with zero arguments, so without this override an inherited
        /// copy would lose its ratio and effect hash.
        /// </summary>
        public override void CopyTo(BasicBuff other)
        {
            base.CopyTo(other);

            if (other is ReinforceBuff buff)
            {
                buff._ratio = _ratio;
                buff._effectHash = _effectHash;
            }
        }

        protected override void OnEnable(IBuffTarget target)
        {
            if (target is Sword sword)
            {
                sword.Reinforce(_ratio);
                _effect = Game.EffectPlayer.PlayRune(_effectHash, sword.transform);
            }
        }

        protected override void OnDisable(IBuffTarget target)
        {
            if (target is Sword sword)
            {
                // The reinforcement goes back to 0, not to any value it had before.
                sword.Reinforce(0);
            }

            if (_effect > 0)
            {
                Game.EffectPlayer.Stop(_effect);
                _effect = 0;
            }
        }
    }
}
