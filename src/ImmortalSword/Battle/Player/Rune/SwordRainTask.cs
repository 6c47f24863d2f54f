/*
 * Each combo starts a rain: its effect plays at once, and after the entity's damage delay every
 * monster on the field is hurt by a share of the rune entity's sword damage.
 */
using System.Collections;
using System.Collections.Generic;
using ImmortalSword.Battle.Enemy;
using ImmortalSword.Media;
using SelmeTix.Time;
using SelmeTix.Unity;
using UnityEngine;
using TriggerTimes = ImmortalSword.Battle.Enemy.FightingRule.TriggerTimes;
using TargetType = ImmortalSword.Battle.Player.RuneView.TargetType;

namespace ImmortalSword.Battle.Player.Rune
{
    public class SwordRainTask : ComboTask
    {
        private readonly List<MonsterUnit> _list;

        private uint _effect;

        public SwordRainTask(RuneEntity entity, TaskInfo info) : base(entity, info)
        {
            _list = new List<MonsterUnit>();
        }

        protected override void OnAchieveCombo(Sword sword, MonsterUnit monster)
        {
            // Each combo starts its own routine, so several rains can be in flight at the same
            // time.
            Timer.SetCoroutine(AttackRoutine());
        }

        private IEnumerator AttackRoutine()
        {
            PlayEffect();
            // A wait of its own: a second combo may start another rain while this one waits.
            yield return new YieldWaitSeconds(Entity.DamageDelay, false);
            // Targets are collected after the wait, so the rain hits the monsters present when it
            // lands.
            Legion.GetAllMonster(_list);

            // Uses the entity's sword, not the sword that made the combo. For example, damage 30
            // with Argument 120 gives 36.
            int damage = Mathf.CeilToInt(Entity.Sword.Damage * Info.Argument / 100f);
            foreach (MonsterUnit monster in _list)
            {
                FightingRule.HurtMonster(monster, damage);
            }
            _list.Clear();
        }

        private void PlayEffect()
        {
            // An id of 0 means no effect is playing; otherwise the earlier rain effect is stopped,
            // so only the newest one shows.
            if (_effect > 0)
                Effect.Stop(_effect);
            _effect = EffectUtils.PlayOnEffectLayer(Entity.Effect, Vector3.zero);
        }
    }
}
