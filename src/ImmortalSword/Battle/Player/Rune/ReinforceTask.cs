/*
 * When the task is added to a rune, gives each sword in the player's AllSwords a Reinforce buff of
 * Argument strength, and on release removes it from each sword in AllSwords. It passes
 * int.MaxValue where FreezeTask and SealTask pass PersistRounds. Only swords in the list at that
 * moment receive the buff.
 */
using ImmortalSword.Battle.Buff;

namespace ImmortalSword.Battle.Player.Rune
{
    public class ReinforceTask : RuneTask
    {
        private static readonly int EffectHash = Game.EffectPlayer.StringToHash("reinforce_white");

        public ReinforceTask(RuneEntity entity, TaskInfo info) : base(entity, info)
        {
        }

        protected override void OncePassiveTask()
        {
            var swords = BattleSystem.Immortal.AllSwords;
            for (int i = 0, n = swords.Count; i < n; ++i)
            {
                swords[i].AddBuff(BuffType.Reinforce, int.MaxValue, Info.Argument, EffectHash);
            }
        }

        protected override void OnRelease()
        {
            var swords = BattleSystem.Immortal.AllSwords;
            for (int i = 0, n = swords.Count; i < n; ++i)
            {
                swords[i].RemoveBuff(BuffType.Reinforce);
            }
        }
    }
}
