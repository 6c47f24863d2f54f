/*
 * Defines the base class for a rune's tasks and the TaskInfo numbers each task is built with.
 * RuneEntity drives the hooks: OncePassiveTask when the task is added, RoundPassiveTask once per
 * round, MainTask on each cast through RunMain, and OnRelease when the rune is released.
 * Subclasses override only the hooks they need, and the defaults do nothing.
 */
using System;
using System.Collections;
using SelmeTix.Unity;

namespace ImmortalSword.Battle.Player.Rune
{
    public readonly struct TaskInfo
    {
        public readonly int TriggerTimes;
        public readonly int PersistRounds;
        public readonly int Argument;
        public TaskInfo(int triggerTimes, int persistRounds, int argument)
        {
            TriggerTimes = triggerTimes;
            PersistRounds = persistRounds;
            Argument = argument;
        }
    }

    public class RuneTask
    {
        protected readonly RuneEntity Entity;
        protected readonly TaskInfo Info;
        protected int PersistRounds => Info.PersistRounds;

        private YieldWaitSeconds _wait;

        protected RuneTask(RuneEntity entity, TaskInfo info)
        {
            Entity = entity;
            Info = info;
        }

        public void Release()
        {
            OnRelease();
        }

        protected virtual void OnRelease()
        {
        }

        public void RunOncePassive()
        {
            OncePassiveTask();
        }

        protected virtual void OncePassiveTask()
        {
        }

        public void RunRoundPassive()
        {
            RoundPassiveTask();
        }

        protected virtual void RoundPassiveTask()
        {
        }

        /// <summary>
        /// One YieldWaitSeconds is kept per task and reset for each wait, so repeated waits do not
        /// allocate. Two waits running at once in the same task would share this object.
        /// </summary>
        protected IEnumerator Wait(float seconds)
        {
            if (_wait == null)
            {
                _wait = new YieldWaitSeconds(seconds, false);
            }
            else
            {
                _wait.Reset(seconds, false);
            }

            yield return _wait;
        }

        public void RunMain(Action<RuneTask> done)
        {
            SelmeTix.Time.Timer.SetCoroutine(MainTaskCoroutine(done));
        }

        /// <summary>
        /// done is called only after the nested MainTask enumerator has been run through, and
        /// RuneEntity counts these calls to tell when every task has finished.
        /// </summary>
        private IEnumerator MainTaskCoroutine(Action<RuneTask> done)
        {
            yield return MainTask();
            done(this);
        }

        protected virtual IEnumerator MainTask()
        {
            yield break;
        }
    }
}
