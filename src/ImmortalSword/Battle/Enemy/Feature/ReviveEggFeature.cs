/*
 * Feature for a revive egg. On setup it gives the monster a Revive buff, and every interval of
 * rounds it spawns a revived monster of type target_1. The revived monster's HP is value_1 percent
 * of the egg's parent HP. A fire light effect is shown while the feature is enabled and stopped on
 * disable, and release removes the Revive buff.
 */
using ImmortalSword.Battle.Buff;
using ImmortalSword.Media;
using UnityEngine;

namespace ImmortalSword.Battle.Enemy.Feature
{
    public class ReviveEggFeature : IntervalRoundsFeature
    {
        private uint fireLightId;
        private uint TargetId => (uint) Data.target_1;
        private float Rate => Data.value_1 / 100f;


        protected override void OnInitial()
        {
            base.OnInitial();
            MonsterUnit.AddBuff(BuffType.Revive);
        }

        #region GameFeature

        protected override void OnRelease()
        {
            MonsterUnit.RemoveBuff(BuffType.Revive);
        }

        protected override void OnEnable()
        {
            // The handle is kept so OnDisable can stop the effect; zero means nothing to stop.
            fireLightId = EffectUtils.PlayFireReviveLight(MonsterUnit.transform);
        }

        protected override void OnDisable()
        {
            if (fireLightId != 0)
            {
                Effect.Stop(fireLightId);
            }
            fireLightId = 0;
        }

        #endregion

        #region GameFeature

        protected override void OnTriggerRound()
        {
            // value_1 is a percent of ParentHp and the result is rounded up: ParentHp 1000 at 30
            // gives 300, and ParentHp 1001 gives 301.
            int targetHp = Mathf.CeilToInt(MonsterUnit.ParentHp * Rate);
            MonsterUnit newMonster = BattleSystem.MonsterLegion.CreateReviveMonster(MonsterUnit, TargetId, targetHp);
            EffectUtils.PlayReviveEffect(newMonster.transform);
        }

        #endregion
    }
}
