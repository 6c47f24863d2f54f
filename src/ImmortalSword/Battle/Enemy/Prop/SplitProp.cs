/*
 * On collision, splits an original sword with ratio value_1 / 100, e.g. 50 gives 0.5; copies are
 * ignored.
 */
using ImmortalSword.Battle.Player;

namespace ImmortalSword.Battle.Enemy.Prop
{
    /// <summary>
    /// 飞剑分裂道具（如[龙神珠]）：碰撞后玩家飞剑分裂为原来的数量
    /// </summary>
    public class SplitProp : BasicProp
    {
        protected override bool DelayRemove => true;

        protected override void OnTrigger(Sword sword)
        {
            // Stops split copies from splitting again.
            if (sword.IsCopy)
            {
                return;
            }

            BattleSystem.Immortal.SplitSword(sword, Data.value_1 / 100f);
        }
    }
}
