/*
 * On collision, adds a Reinforce buff with round_time_1, value_1 and a fixed effect hash to every
 * sword the immortal currently has.
 */
using ImmortalSword.Battle.Buff;
using ImmortalSword.Battle.Player;

namespace ImmortalSword.Battle.Enemy.Prop
{
    /// <summary>
    /// 强化道具：在接下来的一轮中，所有飞剑伤害增加，所有飞剑暴击提升
    /// </summary>
    public class ReinforceProp : BasicProp
    {
        /// <summary>
        /// Hashed once, when the type is first used, so Game.EffectPlayer must exist by then.
        /// </summary>
        private static readonly int EffectHash = Game.EffectPlayer.StringToHash("reinforce_yellow");

        protected override bool DelayRemove => false;

        protected override void OnTrigger(Sword sword)
        {
            var time = Data.round_time_1;
            var val = Data.value_1;
            var list = BattleSystem.Immortal.AllSwords;
            for (int i = 0, count = list.Count; i < count; i++)
            {
                list[i].AddBuff(BuffType.Reinforce, time, val, EffectHash);
            }
        }
    }
}
