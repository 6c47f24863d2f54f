/*
 * Turns the player's extra mirror on when the task is added to a rune and off again when the rune
 * is released, with no main action on cast.
 */
namespace ImmortalSword.Battle.Player.Rune
{
    public class MirrorTask : RuneTask
    {
        public MirrorTask(RuneEntity entity, TaskInfo info) : base(entity, info)
        {
        }

        protected override void OncePassiveTask()
        {
            BattleSystem.Immortal.SetExtraMirrorActive(true);
        }

        protected override void OnRelease()
        {
            BattleSystem.Immortal.SetExtraMirrorActive(false);
        }
    }
}
