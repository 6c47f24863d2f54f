/*
 * On each cast, plays the freeze effect and sound and waits the entity's damage delay. It then
 * freezes the monster legion for PersistRounds and gives every current monster a Freeze buff of
 * the same length.
 */
using System.Collections;
using System.Collections.Generic;
using ImmortalSword.Battle.Buff;
using ImmortalSword.Battle.Enemy;

namespace ImmortalSword.Battle.Player.Rune
{
    public class FreezeTask : RuneTask
    {
        private readonly List<MonsterUnit> _monsterList;

        public FreezeTask(RuneEntity entity, TaskInfo info) : base(entity, info)
        {
            _monsterList = new List<MonsterUnit>();
        }

        protected override IEnumerator MainTask()
        {
            Game.EffectPlayer.PlayRune(Entity.Effect);
            Game.AudioPlayer.PlayFrozen();
            yield return Wait(Entity.DamageDelay);

            BattleSystem.MonsterLegion.Freeze(PersistRounds);
            BattleSystem.MonsterLegion.GetAllMonster(_monsterList);
            foreach (var monster in _monsterList)
            {
                monster.AddBuff(BuffType.Freeze, PersistRounds, 0, 0);
            }

            // Emptied after use so the reused list holds no monster references between casts.
            _monsterList.Clear();
        }
    }
}
