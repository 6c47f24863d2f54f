/*
 * Every interval of rounds, the monster drains HP from nearby monsters and heals itself by the
 * total. It searches for colliders within a radius of 3 around itself and takes up to
 * trigger_time_1 eligible monsters. It removes value_1 percent of each one's max HP and shows a
 * damage number and a suck effect for each. It then adds the sum to itself and shows it as a heal.
 */
using System;
using System.Collections.Generic;
using ImmortalSword.Battle.Damage;
using ImmortalSword.Media;
using UnityEngine;

namespace ImmortalSword.Battle.Enemy.Feature
{
    public class SuckFeature : IntervalRoundsFeature
    {
        private readonly List<MonsterUnit> _targetUnits;
        /// <summary>
        /// Zero when Data is absent, which makes OnTriggerRound return at once.
        /// </summary>
        private int MaxTargetCount => Data?.trigger_time_1 ?? 0;

        /// <summary>
        /// Reused result buffer for the overlap query, so at most 16 colliders are seen per search.
        /// </summary>
        private Collider2D[] hits;

        public SuckFeature()
        {
            _targetUnits = new List<MonsterUnit>(6);

            hits = new Collider2D[16];
        }

        protected override void OnTriggerRound()
        {
            if (MaxTargetCount == 0)
            {
                return;
            }

            // Cleared first because the non-alloc query writes only the slots it fills, and the
            // loop below scans the whole array.
            Array.Clear(hits, 0, hits.Length);
            Physics2D.OverlapCircleNonAlloc(MonsterUnit.Position, 3f, hits);
            _targetUnits.Clear();
            int searchCount = 0;
            foreach (Collider2D hit in hits)
            {
                if (hit == null)
                {
                    continue;
                }

                MonsterUnit targetUnit = BattleSystem.MonsterLegion.GetUnit(hit) as MonsterUnit;
                if (targetUnit == null)
                {
                    continue;
                }

                // Skips the monster's own collider.
                if (hit == MonsterUnit.Collider)
                {
                    continue;
                }

                // Monsters with the Suck, FastMove or ReviveEgg feature are never drained.
                if (targetUnit.FeatureType == FeatureType.Suck)
                {
                    continue;
                }

                if (targetUnit.FeatureType == FeatureType.FastMove)
                {
                    continue;
                }

                if (targetUnit.FeatureType == FeatureType.ReviveEgg)
                {
                    continue;
                }

                _targetUnits.Add(targetUnit);

                ++searchCount;
                if (searchCount >= MaxTargetCount)
                {
                    break;
                }
            }

            int treatTotal = 0;
            foreach (MonsterUnit targetUnit in _targetUnits)
            {
                // Rounded up for each target: MaxHp 250 at value_1 10 gives 25, and MaxHp 255
                // gives 26.
                int treatValue = Mathf.CeilToInt(targetUnit.MaxHp * Data.value_1 / 100f);
                treatTotal += treatValue;
                targetUnit.AddHp(-treatValue);
                BattleSystem.DamageFactory.Display(NumberType.Hurt, treatValue, targetUnit.Position);

                EffectUtils.PlaySuck(MonsterUnit.transform, MonsterUnit.transform.InverseTransformPoint(targetUnit.Position));
            }

            // Heals only when something was drained; the heal is the sum of the computed amounts.
            if (treatTotal > 0)
            {
                MonsterUnit.AddHp(treatTotal);
                BattleSystem.DamageFactory.Display(NumberType.Treat, treatTotal, MonsterUnit.Position);
            }
        }
    }
}
