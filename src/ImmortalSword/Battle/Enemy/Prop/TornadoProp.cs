/*
 * On collision, damages every monster GetCircleMonsters returns around the prop's cell by value_1
 * percent of that monster's own MaxHp, then plays the tornado rune effect and sound.
 */
using System.Collections.Generic;
using UnityEngine;
using ImmortalSword.Battle.Player;

namespace ImmortalSword.Battle.Enemy.Prop
{
    /// <summary>
    /// 龙卷（如[龙胆药剂]）：碰撞后对九宫格内的怪造成范围伤害
    /// </summary>
    public class TornadoProp : BasicProp
    {
        /// <summary>
        /// Hashed once, when the type is first used, so Game.EffectPlayer must exist by then.
        /// </summary>
        private static readonly int EffectHash = Game.EffectPlayer.StringToHash("tornado");
        private readonly List<MonsterUnit> _list;

        public TornadoProp()
        {
            _list = new List<MonsterUnit>();
        }

        protected override bool DelayRemove => false;

        protected override void OnTrigger(Sword sword)
        {
            var line = Unit.Line;
            var column = Unit.Column;
            var legion = BattleSystem.MonsterLegion;
            legion.GetCircleMonsters(line, column, _list);
            var rule = BattleSystem.FightingRule;
            var rate = Data.value_1 / 100f;
            foreach (var monster in _list)
            {
                // Worked out per target and truncated, e.g. value_1 20 and MaxHp 333 give 66.
                var val = (int)(monster.MaxHp * rate);
                rule.HurtMonster(monster, val);
            }

            Game.EffectPlayer.PlayRune(EffectHash, Unit.Position);
            Game.AudioPlayer.PlayTornadoTrigger();
            _list.Clear();
        }
    }
}
