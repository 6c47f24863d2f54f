/*
 * Keeps an Alpha group buff on the owning monster and on every overlapping monster whose Size is 1
 * or less. OnEnable buffs the owner, records it in _covers and runs a first scan. The shared
 * trigger rule reruns the scan whenever the legion adds a unit or advances. Each newly buffed
 * monster goes into _covers and is watched through OnDead, so a dead monster leaves the set.
 * OnDisable stops the effect, strips this instance's buff from everything still in _covers and
 * empties the set.
 */
using System;
using System.Collections.Generic;
using ImmortalSword.Battle.Buff;
using SelmeTix.Media;
using UnityEngine;

namespace ImmortalSword.Battle.Enemy.Feature
{
    /// <summary>
    /// 群首
    /// 1：为相邻的小体积怪添加免疫击飞的BUFF
    /// </summary>
    public class AlphaFeature : MonsterFeature
    {
        /// <summary>
        /// Size of the reusable hit buffer; overlaps beyond twelve in one scan are not returned and
        /// get no buff that round.
        /// </summary>
        private const int MaxHitResult = 12;
        /// <summary>
        /// Shared by all instances; each construction takes the next value, so a pooled instance
        /// keeps one group id across reuse.
        /// </summary>
        private static int _nextGroup = 1;

        /// <summary>
        /// One stateless rule shared by all instances; each instance passes in its own trigger
        /// action.
        /// </summary>
        private static readonly ITriggerRule AlphaTriggerRule = new AlphaTrigger();
        private readonly RaycastHit2D[] _hits;
        /// <summary>
        /// Monsters this instance has buffed; it stops the buff being added twice and lists what
        /// OnDisable must undo.
        /// </summary>
        private readonly HashSet<MonsterUnit> _covers;
        private readonly Action<Unit> _onMonsterDead;
        private readonly int _group;
        private uint _effectId;

        public AlphaFeature()
        {
            _hits = new RaycastHit2D[MaxHitResult];
            _covers = new HashSet<MonsterUnit>();
            // Cached once so the same delegate is added to and removed from OnDead.
            _onMonsterDead = OnMonsterDead;
            _group = _nextGroup++;
        }

        protected override ITriggerRule TriggerRule => AlphaTriggerRule;

        private void AlphaRound()
        {
            // A zero-distance cast with radius equal to the owner's Size returns the colliders
            // overlapping that circle.
            var size = Physics2D.CircleCastNonAlloc(
                MonsterUnit.transform.position,
                MonsterUnit.Size,
                Vector2.zero,
                _hits,
                0
            );
            for (var i = 0; i < size; i++)
            {
                var unit = BattleSystem.MonsterLegion.GetUnit(_hits[i].collider);
                if (unit == null)
                {
                    continue;
                }

                // Monsters larger than size 1 are left out.
                if (unit.Size > 1)
                {
                    continue;
                }

                if (unit is not MonsterUnit monster)
                {
                    continue;
                }

                // Already buffed by this instance, which includes the owner itself.
                if (_covers.Contains(monster))
                {
                    continue;
                }

                monster.AddGroupBuff(BuffType.Alpha, _group);
                monster.OnDead += _onMonsterDead;
                _covers.Add(monster);
            }
        }

        private void OnMonsterDead(Unit unit)
        {
            if (unit is not MonsterUnit monster)
            {
                return;
            }

            monster.OnDead -= _onMonsterDead;
            _covers.Remove(monster);
        }

        protected override void OnEnable()
        {
            _effectId = Game.EffectPlayer.PlayFeatureTrigger(
                Type,
                MonsterUnit.transform,
                Vector3.zero,
                Quaternion.LookRotation(Vector3.forward)
            );
            MonsterUnit.AddGroupBuff(BuffType.Alpha, _group);
            // Adding the owner makes scans skip it and lets OnDisable remove its buff with the
            // rest; the owner is not subscribed to OnDead.
            _covers.Add(MonsterUnit);
            AlphaRound();
        }

        protected override void OnDisable()
        {
            // Zero means no effect is playing, so a second OnDisable skips this step.
            if (_effectId != 0)
            {
                Effect.Stop(_effectId);
                _effectId = 0;
            }

            foreach (var item in _covers)
            {
                item.OnDead -= _onMonsterDead;
                item.RemoveGroupBuff(BuffType.Alpha, _group);
            }

            _covers.Clear();
        }

        protected override void OnTrigger()
        {
            AlphaRound();
        }

        private class AlphaTrigger : ITriggerRule
        {
            /// <summary>
            /// Both events rerun the scan, because a new unit or an advance can bring new
            /// neighbours into range.
            /// </summary>
            public void Install(MonsterUnit monster, Action action)
            {
                BattleSystem.MonsterLegion.OnAddUnit += action;
                BattleSystem.MonsterLegion.OnAdvance += action;
            }

            public void Uninstall(MonsterUnit monster, Action action)
            {
                BattleSystem.MonsterLegion.OnAddUnit -= action;
                BattleSystem.MonsterLegion.OnAdvance -= action;
            }
        }
    }
}
