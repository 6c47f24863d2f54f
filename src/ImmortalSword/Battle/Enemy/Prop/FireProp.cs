/*
 * On collision, adds a Burn buff, with round_time_1 and value_1 as its arguments, to every monster
 * GetCircleMonsters returns around the prop's cell, then plays a sound.
 */
using System.Collections.Generic;
using ImmortalSword.Battle.Buff;
using ImmortalSword.Battle.Damage;
using ImmortalSword.Battle.Player;
using UnityEngine;

namespace ImmortalSword.Battle.Enemy.Prop
{
    /// <summary>
    /// 火（如[阳炎符]）：碰撞后给九宫格怪施加灼烧
    /// </summary>
    public class FireProp : BasicProp
    {
        private readonly List<MonsterUnit> _list;

        public FireProp()
        {
            _list = new List<MonsterUnit>();
        }

        protected override bool DelayRemove => false;

        protected override void OnTrigger(Sword sword)
        {
            var line = Unit.Line;
            var column = Unit.Column;
            var legion = BattleSystem.MonsterLegion;
            var time = Data.round_time_1;
            var val = Data.value_1;
            // The legion fills the list, and it is cleared after use so it keeps no references.
            legion.GetCircleMonsters(line, column, _list);
            foreach (var monster in _list)
            {
                monster.AddBuff(BuffType.Burn, time, val);
            }

            Game.AudioPlayer.PlayFireTrigger();
            _list.Clear();
        }
    }
}
