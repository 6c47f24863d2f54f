/*
 * When the monster is dying, calls SplitMonster with target_1 and value_1 percent of the monster's
 * MaxHp, truncated.
 */
using UnityEngine;

namespace ImmortalSword.Battle.Enemy.Feature
{
    /// <summary>
    /// 分裂
    /// 1：死亡时分裂出小体积的怪物
    /// </summary>
    public class DivisionFeature : MonsterFeature
    {
        protected override ITriggerRule TriggerRule => PresetTrigger.DyingTrigger;

        protected override void OnTrigger()
        {
            // e.g. MaxHp 250 and value_1 30 give 75.
            var val = (int)(MonsterUnit.MaxHp * Data.value_1 / 100f);
            BattleSystem.MonsterLegion.SplitMonster(
                MonsterUnit,
                (uint)Data.target_1,
                val
            );
        }
    }
}
