/*
 * Builds a RuneEntity from the skill record for an id and gives it up to three tasks, one per
 * state slot in the record. A slot is used only when its state is above 0. Its trigger time, round
 * time and value become TriggerTimes, PersistRounds and Argument. Tasks are added in slot order,
 * and each task's once-passive effect starts as it is added.
 */
using ImmortalSword.XLua.Data;

namespace ImmortalSword.Battle.Player.Rune
{
    public class RuneFactory
    {
        public RuneEntity Create(uint id, Sword sword)
        {
            var data = Data.Repository.Skill.Get(id);
            var entity = new RuneEntity(data, sword);

            if (data.state_1 > 0)
            {
                var task = new TaskInfo(data.trigger_time_1, data.round_time_1, data.value_1);
                AddRuneTask(entity, (TaskType)data.state_1, task);
            }

            if (data.state_2 > 0)
            {
                var task = new TaskInfo(data.trigger_time_2, data.round_time_2, data.value_2);
                AddRuneTask(entity, (TaskType)data.state_2, task);
            }

            // At most three tasks are added here, which is exactly the limit RuneEntity.AddTask
            // accepts.
            if (data.state_3 > 0)
            {
                var task = new TaskInfo(data.trigger_time_3, data.round_time_3, data.value_3);
                AddRuneTask(entity, (TaskType)data.state_3, task);
            }

            return entity;
        }

        private void AddRuneTask(RuneEntity entity, TaskType type, TaskInfo info)
        {
            // TaskType values outside these cases add no task. ContinuePercentHit builds the same
            // Percent DamageTask as PercentHit; the number of rounds it hits comes from its
            // TriggerTimes.
            switch (type)
            {
                case TaskType.ConstantHit:
                    entity.AddTask(new DamageTask(entity, info, DamageType.Constant));
                    break;
                case TaskType.PercentHit:
                    entity.AddTask(new DamageTask(entity, info, DamageType.Percent));
                    break;
                case TaskType.FatalHit:
                    entity.AddTask(new DamageTask(entity, info, DamageType.Fatal));
                    break;
                case TaskType.ContinuePercentHit:
                    entity.AddTask(new DamageTask(entity, info, DamageType.Percent));
                    break;
                case TaskType.Retreat:
                    entity.AddTask(new RetreatTask(entity, info));
                    break;
                case TaskType.Freeze:
                    entity.AddTask(new FreezeTask(entity, info));
                    break;
                // SuperAimTask reads the current reflect count in its constructor, which runs
                // before AddTask applies the new count, so the saved value is the one in force
                // before this rune.
                case TaskType.ExtraAimReflect:
                    entity.AddTask(new SuperAimTask(entity, info));
                    break;
                case TaskType.ReinforceSwords:
                    entity.AddTask(new ReinforceTask(entity, info));
                    break;
                case TaskType.GenerateBuff:
                    entity.AddTask(new PropTask(entity, info));
                    break;
                case TaskType.Reorder:
                    entity.AddTask(new ReorderTask(entity, info));
                    break;
                case TaskType.SealFeature:
                    entity.AddTask(new SealTask(entity, info));
                    break;
                case TaskType.ChainHit:
                    entity.AddTask(new ChainTask(entity, info));
                    break;
                case TaskType.Penetrate:
                    entity.AddTask(new PenetrateTask(entity, info));
                    break;
                case TaskType.ExtraMirror:
                    entity.AddTask(new MirrorTask(entity, info));
                    break;
            }
        }
    }
}
