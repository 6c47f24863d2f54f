/*
 * On collision, damages every monster on the prop's line by value_1 percent of the sword's damage,
 * then plays the line effect and sound.
 */
using System.Collections.Generic;
using ImmortalSword.Battle.Player;
using SelmeTix.Algorithm;

namespace ImmortalSword.Battle.Enemy.Prop
{
    /// <summary>
    /// 横轴伤害道具（如[青鸾]、[烈阳令]）：碰撞后对横轴上所有怪造成伤害
    /// </summary>
    public class LineHitProp : BasicProp
    {
        private readonly List<MonsterUnit> _list;

        public LineHitProp()
        {
            _list = new List<MonsterUnit>();
        }

        protected override bool DelayRemove => true;

        protected override void OnTrigger(Sword sword)
        {
            BattleSystem.MonsterLegion.GetLineMonsters(Unit.Line, _list);
            var rule = BattleSystem.FightingRule;
            // Same truncated percentage for all targets, e.g. Damage 75 and value_1 200 give 150.
            var val = (int)(sword.Damage * Data.value_1 / 100f);
            foreach (var monster in _list)
            {
                rule.HurtMonster(monster, val);
            }

            Game.EffectPlayer.PlayLineHit(Unit.Line);
            Game.AudioPlayer.PlayLightningHit();
            // Cleared so no monster references stay in the reused list.
            _list.Clear();
        }
    }
}
