using System;

namespace ImmortalSword.Battle.Enemy.Feature {
    /// <summary>
    /// Members after None take implicit values 1 to 5, so inserting one shifts the rest.
    /// </summary>
    public enum TriggerType {
        None = 0,
        /// <summary>
        /// 第几回合开始发动
        /// </summary>
        RoundStart,
        /// <summary>
        /// 第几移动开始发动
        /// </summary>
        MoveStart,
        /// <summary>
        /// 指定生成事件时
        /// </summary>
        MonsterSpawn,
        /// <summary>
        /// 指定死亡事件时
        /// </summary>
        MonsterDead,
        /// <summary>
        /// 指定兵团生成事件时
        /// </summary>
        LegionSpawn,
    }

    public interface ITriggerRule {
        void Install(MonsterUnit monster, Action action);
        /// <summary>
        /// Receives the same pair as Install, so keep the original delegate instance.
        /// </summary>
        void Uninstall(MonsterUnit monster, Action action);
    }
}
