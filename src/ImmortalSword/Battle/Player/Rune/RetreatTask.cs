/*
 * On each cast, plays the rune effect, waits the entity's damage delay, then makes the monster
 * legion retreat by Argument.
 */
using System.Collections;
using UnityEngine;

namespace ImmortalSword.Battle.Player.Rune
{
    public class RetreatTask : RuneTask
    {
        public RetreatTask(RuneEntity entity, TaskInfo info) : base(entity, info)
        {
        }

        protected override IEnumerator MainTask()
        {
            Game.EffectPlayer.PlayRune(Entity.Effect);
            yield return Wait(Entity.DamageDelay);

            BattleSystem.MonsterLegion.Retreat(Info.Argument);
        }
    }
}
