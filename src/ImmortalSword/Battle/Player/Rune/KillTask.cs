/*
 * Base class for rune tasks that act on kills: it registers one kill callback with the fighting
 * rule and leaves the response to subclasses.
 */
using ImmortalSword.Battle.Enemy;
using Sword = ImmortalSword.Battle.Player.Sword;

namespace ImmortalSword.Battle.Player.Rune
{
    public class KillTask : RuneTask
    {
        private readonly System.Action<Sword, MonsterUnit> _onAchieveKill;

        protected readonly FightingRule FightingRule;

        protected KillTask(RuneEntity entity, TaskInfo info) : base(entity, info)
        {
            FightingRule = BattleSystem.FightingRule;
            _onAchieveKill = OnAchieveKill;
        }

        /// <summary>
        /// Registers the callback once, using the task's TriggerTimes; OnAchieveKill then runs when
        /// the fighting rule reports a matching kill.
        /// </summary>
        protected override void OncePassiveTask()
        {
            BattleSystem.FightingRule.SetKillEvent(
                Info.TriggerTimes,
                _onAchieveKill);
        }

        /// <summary>
        /// Does nothing here; subclasses override it.
        /// </summary>
        protected virtual void OnAchieveKill(Sword sword, MonsterUnit monster)
        {
        }
    }
}
