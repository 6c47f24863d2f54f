/*
 * On a combo, hurts every other monster in the sword's line and in its column with a share of the
 * sword's damage, plays the matching hit effects and a lightning sound.
 */
using System.Collections.Generic;
using ImmortalSword.Battle.Enemy;
using ImmortalSword.Media;
using SelmeTix.Unity;
using UnityEngine;
using TriggerTimes = ImmortalSword.Battle.Enemy.FightingRule.TriggerTimes;
using TargetType = ImmortalSword.Battle.Player.RuneView.TargetType;
using Sword = ImmortalSword.Battle.Player.Sword;
using Harm = ImmortalSword.Battle.Enemy.FightingRule.Harm;

namespace ImmortalSword.Battle.Player.Rune
{
    public class LightningTask : ComboTask
    {
        private readonly List<MonsterUnit> _list;

        public LightningTask(RuneEntity entity, TaskInfo info) : base(entity, info)
        {
            _list = new List<MonsterUnit>();
        }

        protected override void OnAchieveCombo(Sword sword, MonsterUnit monster)
        {
            // The share is rounded up. For example, sword damage 37 with Argument 150 gives 55.5,
            // which becomes 56.
            int damage = Mathf.CeilToInt(sword.Damage * Info.Argument / 100f);
            Legion.GetCell(sword.Position, out int line, out int col);

            Legion.GetLineMonsters(line, _list);
            EffectUtils.PlayLineHit(line);
            foreach (MonsterUnit item in _list)
            {
                // The monster that set off the combo is skipped in both passes.
                if (item == monster)
                    continue;
                FightingRule.HurtMonster(item, damage);
            }
            // The list is reused for the column pass, so it is cleared in between and again at the
            // end.
            _list.Clear();

            Legion.GetColumnMonsters(line, col, _list);
            EffectUtils.PlayColumnHit(line, col);
            foreach (MonsterUnit item in _list)
            {
                if (item == monster)
                    continue;
                FightingRule.HurtMonster(item, damage);
            }
            _list.Clear();

            AudioUtils.PlayLightningHit();
        }
    }
}
