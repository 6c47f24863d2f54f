/*
 * Buff that plays a dark cloud effect at the world origin the first time it triggers. On removal
 * it reports its id and stops that effect.
 */
using ImmortalSword.Media;
using UnityEngine;

namespace ImmortalSword.Battle.Buff
{
    public class DarkCloudBuff : BasicBuff
    {
        /// <summary>
        /// Handle of the running cloud effect. Zero means none is playing, so OnTrigger starts the
        /// effect only once and OnDisable stops it only if it was started.
        /// </summary>
        private uint _effect;
        private int _buffId;

        public override BuffType Type => BuffType.DarkCloud;

        protected override void OnInitial(int arg0, int arg1)
        {
            _buffId = arg1;
        }

        protected override void OnEnable(IBuffTarget target)
        {
        }

        protected override void OnDisable(IBuffTarget target)
        {
            BattleSystem.OnBuffDisable(_buffId);
            if (_effect != 0)
            {
                Effect.Stop(_effect);
                _effect = 0;
            }
        }

        protected override void OnTrigger(IBuffTarget target)
        {
            if (_effect == 0)
            {
                _effect = EffectUtils.PlayDarkCloud(Vector3.zero);
            }
        }
    }
}
