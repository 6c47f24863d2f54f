/*
 * On collision, damages every monster GetColumnMonsters returns for the prop's line and column by
 * value_1 percent of the sword's damage, then plays the column effect and sound.
 */
using System.Collections.Generic;
using ImmortalSword.Battle.Player;
using SelmeTix.Algorithm;

namespace ImmortalSword.Battle.Enemy.Prop
{
    /// <summary>
    /// 纵轴伤害道具（如[雷暴]、[风暴]）：碰撞后对列上所有怪造成伤害
    /// </summary>
    public class ColumnHitProp : BasicProp
    {
        private readonly List<MonsterUnit> _list;

        public ColumnHitProp()
        {
            _list = new List<MonsterUnit>();
        }

        protected override bool DelayRemove => true;

        protected override void OnTrigger(Sword sword)
        {
            BattleSystem.MonsterLegion.GetColumnMonsters(Unit.Line, Unit.Column, _list);
            var rule = BattleSystem.FightingRule;
            // Computed once for all targets and truncated, e.g. Damage 120 and value_1 150 give
            // 180.
            var val = (int)(sword.Damage * Data.value_1 / 100f);
            foreach (var monster in _list)
            {
                rule.HurtMonster(monster, val);
            }

            Game.EffectPlayer.PlayColumnHit(Unit.Line, Unit.Column);
            Game.AudioPlayer.PlayLightningHit();
            // Cleared so the reused list holds no monsters between triggers.
            _list.Clear();
        }
    }
}
