/*
 * Deals a rune's damage to monsters over one or more trigger rounds of a cast. In each round
 * MainTask picks targets, plays the cast effect and waits the entity's damage delay. It then
 * computes damage by DamageType, hurts every target through FightingRule, and waits the sword's
 * trigger interval. _targets is reused across rounds and casts, and a manual target picked by the
 * entity takes precedence over TargetType.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ImmortalSword.Battle.Player.Rune
{
    public class DamageTask : RuneTask
    {
        private readonly DamageType _type;
        private readonly List<Enemy.MonsterUnit> _targets;

        public DamageTask(RuneEntity entity, TaskInfo info, DamageType type) : base(entity, info)
        {
            _type = type;
            _targets = new List<Enemy.MonsterUnit>();
        }

        private void SelectTargets()
        {
            // A manual target set by RuneEntity overrides TargetType. Any TargetType other than
            // EnemyAll or RandomEnemyOne throws.
            var manualTarget = Entity.ManualTarget;
            if (manualTarget != null)
            {
                _targets.Clear();
                _targets.Add(manualTarget);
                return;
            }

            const string msg = "Wrong TargetType: {0}";
            var targetType = Entity.TargetType;
            switch (targetType)
            {
                case TargetType.EnemyAll:
                    BattleSystem.MonsterLegion.GetAllMonster(_targets);
                    break;
                case TargetType.RandomEnemyOne:
                    BattleSystem.MonsterLegion.GetRandomMonsters(1, _targets);
                    break;
                default:
                    throw new Exception(string.Format(msg, targetType));
            }
        }

        /// <summary>
        /// Constant uses Argument as it is. Percent takes Argument percent of the sword's damage,
        /// rounded down but never below 1: damage 50 with Argument 30 gives 15, while damage 2 with
        /// Argument 30 gives 0.6, floored to 0 and raised to 1. Fatal returns -1, which MainTask
        /// turns into each target's current Hp.
        /// </summary>
        private int GetDamage()
        {
            int damage;
            switch (_type)
            {
                case DamageType.Constant:
                    damage = Info.Argument;
                    break;
                case DamageType.Percent:
                    damage = Mathf.FloorToInt(Entity.Sword.Damage * (Info.Argument / 100f));
                    damage = System.Math.Max(damage, 1);
                    break;
                case DamageType.Fatal:
                    damage = -1;
                    break;
                default:
                    throw new Exception(string.Format("Wrong DamageType: {0}", _type));
            }

            return damage;
        }

        private Vector2 GetEffectPosition()
        {
            // The effect is placed on the target when there is exactly one. With zero or several
            // targets it plays at the origin.
            return _targets.Count == 1 ? (Vector2)_targets[0].Position : Vector2.zero;
        }

        private void PlayEffect()
        {
            Game.EffectPlayer.PlayRune(Entity.Effect, GetEffectPosition());
        }

        protected override IEnumerator MainTask()
        {
            var triggerInterval = BattleSystem.Args.sword.runeTriggerInterval;
            // A TriggerTimes of 0 or less still runs one round.
            var triggerTimes = System.Math.Max(Info.TriggerTimes, 1);
            for (var i = 0; i < triggerTimes; ++i)
            {
                SelectTargets();
                PlayEffect();
                yield return Wait(Entity.DamageDelay);
                // Damage is computed after the delay, so a Percent value uses the sword's damage
                // at that moment.
                var damage = GetDamage();

                var rule = BattleSystem.FightingRule;
                foreach (var target in _targets)
                {
                    // A negative damage value marks a fatal hit, so the target's remaining Hp is
                    // dealt.
                    rule.HurtMonster(target, damage >= 0 ? damage : target.Hp);
                    Game.EffectPlayer.PlayRune(Entity.HitEffect, target.Position);
                }

                if (_type == DamageType.Fatal)
                {
                    Game.AudioPlayer.PlayFatalHit();
                }

                yield return Wait(triggerInterval);
            }
        }
    }
}
