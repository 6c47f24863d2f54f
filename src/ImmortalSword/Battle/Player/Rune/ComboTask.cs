/*
 * Rune tasks that react to combat triggers. ComboTask hands the fighting rule a combo count and
 * callback, and FireTask uses that callback to burn the struck monster and the monsters in
 * neighbouring cells. FrozenTask reacts to a kill: it plays an effect and sound, waits the rune's
 * damage delay, then freezes the monster legion and adds a Freeze buff to every monster the legion
 * lists.
 */
using ImmortalSword.Battle.Buff;
using ImmortalSword.Battle.Drama;
using UnityEngine;
using SelmeTix;
using SelmeTix.Time;

namespace ImmortalSword.Battle.Player.Rune
{
    public class ComboTask : RuneTask
    {
        /// <summary>
        /// Both are read from BattleSystem once in the constructor, so the task keeps the instances
        /// current at that time.
        /// </summary>
        protected readonly Enemy.MonsterLegion Legion;
        protected readonly FightingRule FightingRule;

        protected ComboTask(RuneEntity entity, TaskInfo info) : base(entity, info)
        {
            Legion = BattleSystem.MonsterLegion;
            FightingRule = BattleSystem.FightingRule;
        }

        protected override void OncePassiveTask()
        {
            // Registers OnAchieveCombo with the combo count from Info.TriggerTimes.
            FightingRule.SetComboEvent(Info.TriggerTimes, OnAchieveCombo);
        }

        /// <summary>
        /// Does nothing here; subclasses override it.
        /// </summary>
        protected virtual void OnAchieveCombo(Sword sword, Enemy.MonsterUnit monster)
        {
            
        }
    }
    
    public class FireTask : ComboTask
    {
        public FireTask(RuneEntity entity, TaskInfo info) : base(entity, info)
        {
        }

        protected override void OnAchieveCombo(Sword sword, Enemy.MonsterUnit monster)
        {
            // Maps the sword's position to grid cell (i, j) and visits the monsters within one
            // cell of it.
            Legion.GetCell(sword.Position, out var i, out var j);
            foreach(var neighbor in Legion.NeighborMonsters(i, j, 1))
            {
                // Skipping the struck monster here keeps it from getting the Burn buff twice,
                // since it always gets it once below.
                if(neighbor == monster)
                    continue;

                neighbor.AddBuff(BuffType.Burn, Info.PersistRounds, Info.Argument);
            }

            monster.AddBuff(BuffType.Burn, Info.PersistRounds, Info.Argument);
            Media.AudioUtils.PlayFireTrigger();
        }
    }

    public class FrozenTask : KillTask
    {
        /// <summary>
        /// Handle of the playing effect; 0 means none.
        /// </summary>
        private uint _effect;
        /// <summary>
        /// One list reused on every trigger, filled by GetAllMonster and cleared after use.
        /// </summary>
        private readonly System.Collections.Generic.List<Enemy.MonsterUnit> _monsterList;

        public FrozenTask(RuneEntity entity, TaskInfo info) : base(entity, info)
        {
            _monsterList = new System.Collections.Generic.List<Enemy.MonsterUnit>();
        }

        protected override void OnAchieveKill(Sword sword, Enemy.MonsterUnit monster)
        {
            // Runs the routine through Timer so the delay below does not block the caller.
            Timer.SetCoroutine(FrozenRoutine());
        }

        private System.Collections.IEnumerator FrozenRoutine()
        {
            PlayEffect();
            Media.AudioUtils.PlayFrozen();
            // Freezing waits for Entity.DamageDelay, after the effect and sound have started.
            yield return Wait(Entity.DamageDelay);

            // 1.设置状态
            BattleSystem.MonsterLegion.Freeze(PersistRounds);
            // 有些怪虽然在格子上, 但是不受冰冻影响
            BattleSystem.MonsterLegion.GetAllMonster(_monsterList);
            foreach(var monster in _monsterList)
            {
                monster.AddBuff(BuffType.Freeze, PersistRounds);
            }
            // Cleared so the list keeps no monster references between triggers.
            _monsterList.Clear();
        }

        private void PlayEffect()
        {
            // Stops a still-running effect so repeated kills do not stack copies.
            if(_effect > 0)
                Media.Effect.Stop(_effect);

            _effect = Media.EffectUtils.PlayOnEffectLayer(Entity.Effect, Vector3.zero);
        }
    }
}
