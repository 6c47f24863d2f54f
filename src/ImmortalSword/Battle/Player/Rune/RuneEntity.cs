/*
 * Runs one rune skill built from SkillData and holds up to three RuneTasks. Passive effects start
 * as each task is added and run again through RunRoundPassive each round. A cast starts with Cast
 * and an optional manual target pick, whose callback leads to Display and
 * BattleSystem.DisplayRune. ContinueCast is then called from outside and starts each task's main
 * coroutine. When all tasks have reported back, the manual target is cleared and
 * BattleSystem.OnRuneCompleted fires. Release undoes each task's effect.
 */
using System;
using ImmortalSword.Battle.Enemy;
using ImmortalSword.XLua.Data;
using UnityEngine;

namespace ImmortalSword.Battle.Player.Rune
{
    public class RuneEntity
    {
        private const int MaxTask = 3;
        private const float EffectTimeout = 0.5f;
        private const int NormalMonsterMask = 1;
        /// <summary>
        /// The mask values are bit flags: 1 | 2 = 3 selects both normal and elite monsters.
        /// </summary>
        private const int EliteMonsterMask = 2;

        private readonly SkillData _data;
        private readonly Sword _sword;
        private readonly RuneTask[] _tasks;
        private readonly Action<Unit> _onTargetSelected;
        private readonly Action<RuneTask> _onTaskComplete;

        /// <summary>
        /// Set only by target selection and cleared when a cast completes. DamageTask reads it in
        /// place of TargetType.
        /// </summary>
        private MonsterUnit _manualTarget;
        private int _taskCount;
        private int _completeCount;
        private int _usableTimes;

        public TargetType TargetType => (TargetType)_data.target_1;
        public int Target => _data.target_1;
        /// <summary>
        /// damage_delay is in milliseconds, so 250 becomes 0.25 seconds.
        /// </summary>
        public float DamageDelay => _data.damage_delay / 1000f;
        public uint Id => _data.id;
        public Sword Sword => _sword;
        public MonsterUnit ManualTarget => _manualTarget;

        public int Effect { get; }
        public int HitEffect { get; }

        public RuneEntity(SkillData data, Sword sword)
        {
            _data = data;
            _sword = sword;
            // One use by default, until SetUsableTimes changes it.
            _usableTimes = 1;
            _tasks = new RuneTask[MaxTask];
            _taskCount = 0;
            _onTargetSelected = OnTargetSelected;
            _onTaskComplete = OnTaskComplete;
            _manualTarget = null;
            Effect = Game.EffectPlayer.StringToHash(data.effect_3d);
            HitEffect = Game.EffectPlayer.StringToHash(data.effect_3d_hit);
        }

        public void Release()
        {
            for (var i = 0; i < _taskCount; ++i)
            {
                _tasks[i].Release();
            }
        }

        public void SetUsableTimes(int times)
        {
            _usableTimes = times;
        }

        public void AddTask(RuneTask task)
        {
            if (_taskCount >= MaxTask)
            {
                throw new Exception(string.Format("Rune entity cannot accept more than {0} tasks", MaxTask));
            }

            // RunOncePassive is called right here, so a task's once-passive effect is in force
            // from the moment it is added.
            _tasks[_taskCount++] = task;
            task.RunOncePassive();
        }

        public void RunRoundPassive()
        {
            for (int i = 0; i < _taskCount; ++i)
            {
                _tasks[i].RunRoundPassive();
            }
        }

        private bool NeedManualSelect()
        {
            var type = TargetType;
            return type == TargetType.EnemyOne || type == TargetType.EnemyOneExceptBoss;
        }

        private void ManualSelectTarget()
        {
            // EnemyOneExceptBoss picks from normal monsters only (mask 1), while EnemyOne also
            // allows elites (mask 3).
            var typeMask = NormalMonsterMask;
            if (TargetType != TargetType.EnemyOneExceptBoss)
            {
                typeMask |= EliteMonsterMask;
            }

            BattleSystem.SelectMonsterUnit(typeMask, _onTargetSelected);
        }

        public void Cast()
        {
            // A rune used up does not cast, and the aim comes back at once.
            if (_usableTimes <= 0)
            {
                BattleSystem.OnRuneCompleted();
                return;
            }

            --_usableTimes;
            if (NeedManualSelect())
            {
                ManualSelectTarget();
            }
            else
            {
                Display();
            }
        }

        private void OnTargetSelected(Unit unit)
        {
            _manualTarget = unit as MonsterUnit;
            Display();
        }

        private void Display()
        {
            BattleSystem.DisplayRune(Id);
        }

        /// <summary>
        /// Called from outside after the rune has been displayed. It starts the main phase of every
        /// task.
        /// </summary>
        public void ContinueCast()
        {
            RunMainTasks();
        }

        private void RunMainTasks()
        {
            // Reset on each cast, because OnTaskComplete compares it with _taskCount to tell when
            // the last task of this cast has finished.
            _completeCount = 0;
            for (int i = 0; i < _taskCount; ++i)
            {
                _tasks[i].RunMain(_onTaskComplete);
            }
        }

        private void OnTaskComplete(RuneTask task)
        {
            ++_completeCount;
            if (_completeCount == _taskCount)
            {
                _manualTarget = null;
                BattleSystem.OnRuneCompleted();
            }
        }
    }
}
