/*
 * When the monster is dying, asks the legion to replace it, passing a fixed id constant.
 */
using ImmortalSword.Battle.Buff;
using UnityEngine;

namespace ImmortalSword.Battle.Enemy.Feature
{
    /// <summary>
    /// 爆裂
    /// 1：死亡时替换为随机新怪物
    /// </summary>
    public class BurstFeature : MonsterFeature
    {
        private static readonly uint RandomBuff = 601;

        protected override ITriggerRule TriggerRule => PresetTrigger.DyingTrigger;

        protected override void OnTrigger()
        {
            BattleSystem.MonsterLegion.ReplaceUnit(MonsterUnit, RandomBuff);
        }
    }
}
