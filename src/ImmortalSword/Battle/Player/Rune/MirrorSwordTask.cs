/*
 * Turns on the mirror sword once with a ratio of Argument / 100, for example 40 → 0.4, and turns
 * it off on release.
 */
using ImmortalSword.Battle.Buff;
using ImmortalSword.Battle.Enemy;
using ImmortalSword.Battle.UI;
using Sword = ImmortalSword.Battle.Player.Sword;

namespace ImmortalSword.Battle.Player.Rune
{
    public class MirrorSwordTask : RuneTask
    {
        public MirrorSwordTask(RuneEntity entity, TaskInfo info) : base(entity, info)
        {
        }

        protected override void OncePassiveTask()
        {
            BattleSystem.Immortal.EnableMirrorSword(Info.Argument / 100f);
        }

        protected override void OnRelease()
        {
            BattleSystem.Immortal.DisableMirrorSword();
        }
    }
}
