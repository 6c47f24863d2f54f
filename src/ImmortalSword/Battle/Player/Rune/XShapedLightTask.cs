/*
 * On a combo, hurts every monster that Legion.XMonsters returns for the sword's cell, except the
 * one that set off the combo, with a share of the sword's damage. It then plays the X-shaped light
 * effect and a hit sound.
 */
using ImmortalSword.Battle.Enemy;
using ImmortalSword.Media;
using SelmeTix.Unity;
using UnityEngine;
using TriggerTimes = ImmortalSword.Battle.Enemy.FightingRule.TriggerTimes;
using TargetType = ImmortalSword.Battle.Player.RuneView.TargetType;
using Harm = ImmortalSword.Battle.Enemy.FightingRule.Harm;
using Sword = ImmortalSword.Battle.Player.Sword;

namespace ImmortalSword.Battle.Player.Rune
{
    public class XShapedLightTask : ComboTask
    {
        public XShapedLightTask(RuneEntity entity, TaskInfo info) : base(entity, info)
        {
        }

        protected override void OnAchieveCombo(Sword sword, MonsterUnit monster)
        {
            Legion.GetCell(sword.Position, out int line, out int col);
            UnitBoard.MonsterList monsters = Legion.XMonsters(line, col);
            // The share is rounded up. For example, sword damage 25 with Argument 70 gives 17.5,
            // which becomes 18.
            int damage = Mathf.CeilToInt(sword.Damage * Info.Argument / 100f);
            foreach (MonsterUnit item in monsters)
            {
                if (item == monster)
                    continue;
                FightingRule.HurtMonster(item, damage);
            }
            
            Vector2 size = Legion.CellSize;
            // The arm vectors are half a cell wide and one cell tall, mirrored in x. For example,
            // a 2 × 1.6 cell gives right (1, 1.6) and left (-1, 1.6).
            Vector2 right = new Vector2(size.x * 0.5f, size.y);
            Vector2 left = new Vector2(-right.x, right.y);
            EffectUtils.PlayXShapedLightHit(line, col, left, right);
            AudioUtils.PlayChainHit();
        }
    }
}
