/*
 * Four reinforcement buffs. ReinforceSuperBuff sits on one sword and adds a damage ratio to it
 * while active. The other three, on enable or reset, give a ReinforceSuper buff with their own
 * rounds and raw ratio to a group of swords from BattleSystem.Immortal.AllSwords. The code treats
 * the first ExtraSwordCount entries as the extra swords: ReinforceNormal picks the swords after
 * them, ReinforceExtra picks only them, and ReinforceAll picks every sword. The group buffs report
 * their configured id to BattleSystem.OnBuffDisable when removed.
 */
using ImmortalSword.Media;
using UnityEngine;

namespace ImmortalSword.Battle.Buff
{
    public class ReinforceSuperBuff : BasicBuff
    {
        private const int EffectId = 1104;
        /// <summary>
        /// Fraction added to the sword while enabled and subtracted again when disabled.
        /// </summary>
        private float _ratio;
        private uint _effect;

        public override int EffectLevel => 2;
        public override BuffType Type => BuffType.ReinforceSuper;

        protected override void OnInitial(int arg0, int arg1)
        {
            // arg0 is a percent, so 150 gives a ratio of 1.5. OnDisable subtracts the same value
            // that OnEnable added, so the ratio has to stay the same between the two calls.
            _ratio = arg0 / 100f;
        }

        /// <summary>
        /// Copies the ratio along with the base state, so a copied buff adds and removes the same
        /// amount. The ratio is skipped when other is a different buff class.
        /// </summary>
        public override void CopyTo(BasicBuff other)
        {
            base.CopyTo(other);
            if (other is ReinforceSuperBuff buff)
            {
                buff._ratio = _ratio;
            }
        }

        protected override void OnEnable(IBuffTarget target)
        {
            // Only swords are reinforced; any other target gets no effect.
            if (target is Player.Sword sword)
            {
                sword.AddReinforce(_ratio);
            }
        }

        protected override void OnDisable(IBuffTarget target)
        {
            if (target is Player.Sword sword)
            {
                sword.DelReinforce(_ratio);
            }
        }

        /// <summary>
        /// Attaches the effect to the given transform and keeps its handle so HideEffect can stop
        /// it.
        /// </summary>
        public override void ShowEffect(Transform target)
        {
            _effect = Effect.PlayOnParent(EffectId, target);
        }

        public override void HideEffect()
        {
            // Stops the effect only when a handle is held, then clears it so repeated calls do
            // nothing.
            if (_effect > 0)
            {
                Effect.Stop(_effect);
                _effect = 0;
            }
        }
    }

    public class ReinforceNormalBuff : BasicBuff
    {
        private int _buffId;
        /// <summary>
        /// Raw value from arg0, passed to each sword's AddBuff call together with this buff's
        /// _rounds.
        /// </summary>
        private int _damageRatio;
        public override BuffType Type => BuffType.ReinforceNormal;

        protected override void OnInitial(int arg0, int arg1)
        {
            _damageRatio = arg0;
            _buffId = arg1;
        }

        #region BasicBuff

        /// <summary>
        /// A reset repeats the grant from OnEnable, so each chosen sword gets a fresh
        /// ReinforceSuper buff with the current rounds.
        /// </summary>
        protected override void OnReset()
        {
            var list = BattleSystem.Immortal.AllSwords;
            int max = list.Count;
            int extraCount = BattleSystem.SwordFactory.ExtraSwordCount;
            for (int i = 0; i < max; i++)
            {
                // Indices below ExtraSwordCount are skipped. With 5 swords and ExtraSwordCount 2,
                // indices 2, 3 and 4 are buffed; if ExtraSwordCount is at least the list count, no
                // sword is buffed.
                if (i >= extraCount)
                {
                    list[i].AddBuff(BuffType.ReinforceSuper, _rounds, _damageRatio);
                }
            }
        }

        protected override void OnEnable(IBuffTarget target)
        {
            var list = BattleSystem.Immortal.AllSwords;
            int max = list.Count;
            int extraCount = BattleSystem.SwordFactory.ExtraSwordCount;
            for (int i = 0; i < max; i++)
            {
                if (i >= extraCount)
                {
                    list[i].AddBuff(BuffType.ReinforceSuper, _rounds, _damageRatio);
                }
            }
        }

        /// <summary>
        /// Only reports the id; the ReinforceSuper buffs given to swords are not removed here.
        /// </summary>
        protected override void OnDisable(IBuffTarget target)
        {
            BattleSystem.OnBuffDisable(_buffId);
        }

        #endregion
    }

    public class ReinforceExtraBuff : BasicBuff
    {
        private int _buffId;
        private int _damageRatio;
        public override BuffType Type => BuffType.ReinforceExtra;

        protected override void OnInitial(int arg0, int arg1)
        {
            _damageRatio = arg0;
            _buffId = arg1;
        }

        #region BasicBuff

        protected override void OnReset()
        {
            var list = BattleSystem.Immortal.AllSwords;
            int count = BattleSystem.SwordFactory.ExtraSwordCount;
            // Loops up to ExtraSwordCount rather than the list count, so AllSwords must hold at
            // least that many entries. With ExtraSwordCount 2, only indices 0 and 1 are buffed.
            for (int i = 0; i < count; i++)
            {
                list[i].AddBuff(BuffType.ReinforceSuper, _rounds, _damageRatio);
            }
        }

        protected override void OnEnable(IBuffTarget target)
        {
            var list = BattleSystem.Immortal.AllSwords;
            int count = BattleSystem.SwordFactory.ExtraSwordCount;
            for (int i = 0; i < count; i++)
            {
                list[i].AddBuff(BuffType.ReinforceSuper, _rounds, _damageRatio);
            }
        }

        protected override void OnDisable(IBuffTarget target)
        {
            BattleSystem.OnBuffDisable(_buffId);
        }

        #endregion
    }

    public class ReinforceAllBuff : BasicBuff
    {
        private int _buffId;
        private int _damageRatio;
        public override BuffType Type => BuffType.ReinforceAll;

        protected override void OnInitial(int arg0, int arg1)
        {
            _damageRatio = arg0;
            _buffId = arg1;
        }

        #region BasicBuff

        protected override void OnReset()
        {
            var list = BattleSystem.Immortal.AllSwords;
            int count = list.Count;
            // Every sword gets the buff, on reset as on enable; an empty list grants nothing.
            for (int i = 0; i < count; i++)
            {
                list[i].AddBuff(BuffType.ReinforceSuper, _rounds, _damageRatio);
            }
        }

        protected override void OnEnable(IBuffTarget target)
        {
            var list = BattleSystem.Immortal.AllSwords;
            int count = list.Count;
            for (int i = 0; i < count; i++)
            {
                list[i].AddBuff(BuffType.ReinforceSuper, _rounds, _damageRatio);
            }
        }

        protected override void OnDisable(IBuffTarget target)
        {
            BattleSystem.OnBuffDisable(_buffId);
        }

        #endregion
    }
}
