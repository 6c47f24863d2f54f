/*
 * On each cast, plays the rune effect, waits the entity's damage delay, then gives every elite
 * monster a Seal buff for PersistRounds. The reused list is emptied afterwards so it keeps no
 * monster references.
 */
using System.Collections;
using System.Collections.Generic;
using ImmortalSword.Battle.Buff;
using ImmortalSword.Battle.Enemy;

namespace ImmortalSword.Battle.Player.Rune
{
    public class SealTask : RuneTask
    {
        private readonly List<MonsterUnit> _list;

        public SealTask(RuneEntity entity, TaskInfo info) : base(entity, info)
        {
            _list = new List<MonsterUnit>();
        }

        protected override IEnumerator MainTask()
        {
            Game.EffectPlayer.PlayRune(Entity.Effect);
            yield return Wait(Entity.DamageDelay);

            BattleSystem.MonsterLegion.GetEliteMonsters(_list);
            foreach (var monster in _list)
            {
                monster.AddBuff(BuffType.Seal, PersistRounds, 0, 0);
            }

            _list.Clear();
        }
    }
}
