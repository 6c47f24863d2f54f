/*
 * On collision, damages either the whole line or the column at the prop's cell by value_1 percent
 * of the sword's damage. The direction is picked at random in each OnInitial and exposed through
 * IconIndex as its enum value.
 */
using System.Collections.Generic;
using ImmortalSword.Battle.Player;
using UnityEngine;

namespace ImmortalSword.Battle.Enemy.Prop
{
    /// <summary>
    /// 闪电道具（如[雷鸣符]）：碰撞后对横轴或纵轴上所有怪造成伤害
    /// </summary>
    public class LightningProp : BasicProp
    {
        private readonly List<MonsterUnit> _list;
        /// <summary>
        /// Fixed from OnInitial until the prop is reused.
        /// </summary>
        private LightningType _type;

        public LightningProp()
        {
            _list = new List<MonsterUnit>();
        }

        protected override bool DelayRemove => true;

        /// <summary>
        /// Line gives 0 and Column gives 1.
        /// </summary>
        public override int IconIndex => (int)_type;

        protected override void OnInitial()
        {
            // Random.value below 0.5 gives Line and anything else gives Column, roughly even odds.
            _type = Random.value < 0.5f ? LightningType.Line : LightningType.Column;
        }

        protected override void OnTrigger(Sword sword)
        {
            var legion = BattleSystem.MonsterLegion;
            if (_type == LightningType.Line)
            {
                legion.GetLineMonsters(Unit.Line, _list);
                Game.EffectPlayer.PlayLineHit(Unit.Line);
            }
            else
            {
                legion.GetColumnMonsters(Unit.Line, Unit.Column, _list);
                Game.EffectPlayer.PlayColumnHit(Unit.Line, Unit.Column);
            }

            var rule = BattleSystem.FightingRule;
            // Truncated, e.g. Damage 90 and value_1 50 give 45.
            var val = (int)(sword.Damage * Data.value_1 / 100f);
            foreach (var monster in _list)
            {
                rule.HurtMonster(monster, val);
            }

            Game.AudioPlayer.PlayLightningHit();
            _list.Clear();
        }

        private enum LightningType
        {
            Line,
            Column
        }
    }
}
