/*
 * While the rune holds this task, sets the fighting rule's chain hit ratio from Argument read as a
 * percent (25 gives 0.25), and sets it to -1 on release.
 */
using ImmortalSword.Battle.Enemy;

namespace ImmortalSword.Battle.Player.Rune
{
    public class ChainTask : RuneTask
    {
        public ChainTask(RuneEntity entity, TaskInfo info) : base(entity, info)
        {
        }

        protected override void OncePassiveTask()
        {
            BattleSystem.FightingRule.SetChainHitRatio(Info.Argument / 100f);
        }

        protected override void OnRelease()
        {
            BattleSystem.FightingRule.SetChainHitRatio(-1f);
        }
    }
}
