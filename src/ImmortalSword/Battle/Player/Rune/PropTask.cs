/*
 * Each round, spawns units of the category in the entity's Target into random empty monster slots.
 * Argument caps how many spawned units may be alive at once, and TriggerTimes caps how many are
 * spawned over the task's life. A death callback lowers the alive count, so freed space can be
 * refilled in later rounds.
 */
using System;
using System.Collections.Generic;
using ImmortalSword.Battle.Enemy;
using UnityEngine;

namespace ImmortalSword.Battle.Player.Rune
{
    public class PropTask : RuneTask
    {
        private readonly List<Vector2Int> _emptySlots;
        /// <summary>
        /// Cached so the same delegate instance is both added to and removed from OnDead.
        /// </summary>
        private readonly Action<Unit> _onUnitDead;
        private int _propCounter;
        private int _spawnCounter;

        public PropTask(RuneEntity entity, TaskInfo info) : base(entity, info)
        {
            _emptySlots = new List<Vector2Int>();
            _onUnitDead = OnUnitDead;
            _propCounter = 0;
            _spawnCounter = 0;
        }

        protected override void RoundPassiveTask()
        {
            var remainTrigger = Info.TriggerTimes - _spawnCounter;
            if (remainTrigger <= 0)
            {
                return;
            }

            var category = (uint)Entity.Target;
            var legion = BattleSystem.MonsterLegion;
            legion.FindEmptySlots(_emptySlots);
            // Example: Argument 3 and TriggerTimes 5, with 2 units alive and 4 spawned so far,
            // give remainSpace 1 and remainTrigger 1, so one unit spawns if a slot is empty. A
            // negative count leaves the loop unrun.
            var remainSpace = Info.Argument - _propCounter;
            var spawnNumber = System.Math.Min(remainSpace, remainTrigger);
            var maxSpawn = _emptySlots.Count;
            for (int i = 0, n = System.Math.Min(spawnNumber, maxSpawn); i < n; ++i)
            {
                // The chosen slot is replaced by the last unused one and the range shrinks, so no
                // slot is picked twice in one round.
                var index = UnityEngine.Random.Range(0, maxSpawn);
                var slot = _emptySlots[index];
                _emptySlots[index] = _emptySlots[maxSpawn - 1];

                var unit = legion.SpawnOne(category, 0, slot.y, slot.x);
                unit.OnDead += _onUnitDead;
                --maxSpawn;
                ++_propCounter;
                ++_spawnCounter;
            }
        }

        private void OnUnitDead(Unit unit)
        {
            unit.OnDead -= _onUnitDead;
            --_propCounter;
        }
    }
}
