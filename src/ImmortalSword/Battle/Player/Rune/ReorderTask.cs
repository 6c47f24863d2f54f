/*
 * On each cast, plays the rune effect, waits the entity's damage delay and reorders the monster
 * legion. It uses one ReviveReorder, created with the task and reused by every cast.
 */
using System.Collections;
using ImmortalSword.Battle.Enemy.Reorder;
using UnityEngine;

namespace ImmortalSword.Battle.Player.Rune
{
    public class ReorderTask : RuneTask
    {
        private readonly ReviveReorder _reviveReorder;

        public ReorderTask(RuneEntity entity, TaskInfo info) : base(entity, info)
        {
            _reviveReorder = new ReviveReorder();
        }

        protected override IEnumerator MainTask()
        {
            Game.EffectPlayer.PlayRune(Entity.Effect);
            yield return Wait(Entity.DamageDelay);

            BattleSystem.MonsterLegion.Reorder(_reviveReorder);
        }
    }
}
