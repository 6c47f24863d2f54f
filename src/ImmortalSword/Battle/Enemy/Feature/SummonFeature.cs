/*
 * Every interval of rounds, spawns up to trigger_time_1 monsters of type target_1 in randomly
 * chosen empty cells next to this monster. Each gets value_1 percent of this monster's max HP, and
 * a summon effect plays on each.
 */
using System;
using ImmortalSword.Media;
using UnityEngine;

namespace ImmortalSword.Battle.Enemy.Feature
{
    public class SummonFeature : IntervalRoundsFeature
    {
        protected override void OnTriggerRound()
        {
            MonsterLegion legion = BattleSystem.MonsterLegion;
            UnitBoard.EmptySlotList emptySet = legion.EmptyNeighborCells(MonsterUnit.Line, MonsterUnit.Column, MonsterUnit.Size);
            uint monsterId = (uint) Data.target_1;
            // Truncated, not rounded: MaxHp 333 at 50 gives 166.
            int maxHp = (int) (MonsterUnit.MaxHp * (Data.value_1 / 100f));
            // Capped by the number of free neighbor cells, so no more spawn than there is room
            // for.
            int count = Math.Min(Data.trigger_time_1, emptySet.Count);
            foreach (var position in emptySet.RandomEnumerator(count))
            {
                MonsterUnit newMonster = legion.SpawnOne(monsterId, maxHp, position.y, position.x);
                EffectUtils.PlaySummonEffect(newMonster.transform);
            }
        }
    }
}
