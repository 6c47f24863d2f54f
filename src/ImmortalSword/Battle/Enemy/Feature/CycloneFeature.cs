/*
 * Keeps a Cyclone group buff on the owning monster and on every monster overlapping it, with no
 * size limit. OnEnable buffs the owner, adds it to _covers and scans once. The shared rule rescans
 * whenever the legion adds a unit or advances. Newly buffed monsters are tracked in _covers and
 * dropped from it through OnDead when they die. OnDisable stops the effect, removes this
 * instance's buff from all tracked monsters and clears the set.
 */
using System;
using System.Collections.Generic;
using ImmortalSword.Battle.Buff;
using SelmeTix.Media;
using UnityEngine;

namespace ImmortalSword.Battle.Enemy.Feature
{
    /// <summary>
    /// 盘旋
    /// 1：为相邻的怪添加盘旋的BUFF
    /// </summary>
    public class CycloneFeature : MonsterFeature
    {
        /// <summary>
        /// Reusable buffer size; overlaps beyond twelve in a scan are not returned and go unbuffed
        /// that round.
        /// </summary>
        private const int MaxHitResult = 12;
        /// <summary>
        /// Each construction takes the next value, so every pooled instance keeps a distinct group
        /// id.
        /// </summary>
        private static int _nextGroup = 1;

        /// <summary>
        /// Stateless and shared; each instance installs its own action through it.
        /// </summary>
        private static readonly ITriggerRule CycloneTriggerRule = new CycloneTrigger();
        private readonly RaycastHit2D[] _hits;
        /// <summary>
        /// Buffed monsters, used to avoid double buffing and to undo everything in OnDisable.
        /// </summary>
        private readonly HashSet<MonsterUnit> _covers;
        private readonly Action<Unit> _onMonsterDead;
        private readonly int _group;
        private uint _effectId;

        public CycloneFeature()
        {
            _hits = new RaycastHit2D[MaxHitResult];
            _covers = new HashSet<MonsterUnit>();
            _onMonsterDead = OnMonsterDead;
            _group = _nextGroup++;
        }

        protected override ITriggerRule TriggerRule => CycloneTriggerRule;

        private void CycloneRound()
        {
            // Zero distance with radius Size finds the colliders overlapping the owner's circle.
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

                if (unit is not MonsterUnit monster)
                {
                    continue;
                }

                // Skips monsters this instance already buffed, the owner included.
                if (_covers.Contains(monster))
                {
                    continue;
                }

                monster.AddGroupBuff(BuffType.Cyclone, _group);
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
            MonsterUnit.AddGroupBuff(BuffType.Cyclone, _group);
            // The owner is tracked so scans skip it and OnDisable unbuffs it, but it gets no
            // OnDead handler.
            _covers.Add(MonsterUnit);
            CycloneRound();
        }

        protected override void OnDisable()
        {
            // Zero means nothing is playing, so repeated disables skip the stop.
            if (_effectId != 0)
            {
                Effect.Stop(_effectId);
                _effectId = 0;
            }

            foreach (var item in _covers)
            {
                item.OnDead -= _onMonsterDead;
                item.RemoveGroupBuff(BuffType.Cyclone, _group);
            }

            _covers.Clear();
        }

        protected override void OnTrigger()
        {
            CycloneRound();
        }

        private class CycloneTrigger : ITriggerRule
        {
            /// <summary>
            /// Adding a unit or advancing can change neighbours, so both rerun the scan.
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
