/*
 * Sets the aim controller's reflect count to Argument while the rune holds the task. On release it
 * restores the count that was read when the task was constructed.
 */
using UnityEngine;

namespace ImmortalSword.Battle.Player.Rune
{
    public class SuperAimTask : RuneTask
    {
        private readonly int _originReflectTimes;

        public SuperAimTask(RuneEntity entity, TaskInfo info) : base(entity, info)
        {
            _originReflectTimes = BattleSystem.Controller.ReflectTimes;
        }

        protected override void OncePassiveTask()
        {
            BattleSystem.Controller.SetReflectTimes(Info.Argument);
        }

        protected override void OnRelease()
        {
            BattleSystem.Controller.SetReflectTimes(_originReflectTimes);
        }
    }
}
