/*
 * Makes the fighting rule ignore shields from the moment the task is added to a rune until the
 * rune is released. It does nothing on cast.
 */
namespace ImmortalSword.Battle.Player.Rune
{
    public class PenetrateTask : RuneTask
    {
        public PenetrateTask(RuneEntity entity, TaskInfo info) : base(entity, info)
        {
        }

        protected override void OncePassiveTask()
        {
            BattleSystem.FightingRule.SetIgnoreShield(true);
        }

        protected override void OnRelease()
        {
            BattleSystem.FightingRule.SetIgnoreShield(false);
        }
    }
}
