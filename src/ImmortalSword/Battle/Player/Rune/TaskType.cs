namespace ImmortalSword.Battle.Player.Rune {
    /// <summary>
    /// DamageType values 1 to 3 match TaskType ConstantHit, PercentHit and FatalHit numerically.
    /// </summary>
    public enum DamageType {
        None = 0,

        /// <summary>
        /// 固伤
        /// </summary>
        Constant = 1,

        /// <summary>
        /// 百分比
        /// </summary>
        Percent = 2,

        /// <summary>
        /// 致命
        /// </summary>
        Fatal = 3,
    }

    /// <summary>
    /// TargetType has no zero member, so a default-initialised field holds 0, which names no
    /// target.
    /// </summary>
    public enum TargetType {
        /// <summary>
        /// 任意一个
        /// </summary>
        EnemyOne = 1,

        /// <summary>
        /// 禁术
        /// </summary>
        EnemyOneExceptBoss = 2,

        /// <summary>
        /// 兵团
        /// </summary>
        EnemyAll = 3,

        /// <summary>
        /// 英雄自己
        /// </summary>
        Sword = 4,

        /// <summary>
        /// 战场
        /// </summary>
        Scene = 5,

        /// <summary>
        /// 随机
        /// </summary>
        RandomEnemyOne = 6,
    }

    /// <summary>
    /// Values are sparse, with no 0, 4, 10 to 25, 27 or 31 to 33. Enum.IsDefined tells listed
    /// numbers from unlisted ones.
    /// </summary>
    public enum TaskType {
        /// <summary>
        /// 固伤
        /// </summary>
        ConstantHit = 1,

        /// <summary>
        /// 常规计算百分比
        /// </summary>
        PercentHit = 2,

        /// <summary>
        /// 致命
        /// </summary>
        FatalHit = 3,

        /// <summary>
        /// 眩晕：替换允许伤害的状态
        /// </summary>
        Freeze = 5,

        /// <summary>
        /// 撤退：替换允许伤害的状态
        /// </summary>
        Retreat = 6,

        /// <summary>
        /// 位移：同列上下交换
        /// 禁术循环：禁术随机替换出现
        /// </summary>
        Reorder = 7,

        /// <summary>
        /// 连击：最受之前的target
        /// |
        /// 一转：旺盛攻击力：连续打击，上一次死亡的情况下，每弹造成上一次50%伤害
        /// </summary>
        ChainHit = 8,

        /// <summary>
        /// 持续计算百分比
        /// 时间流逝：持续计算效果
        /// </summary>
        ContinuePercentHit = 9,

        /// <summary>
        /// 额外瞄准反射
        /// </summary>
        ExtraAimReflect = 26,

		/// <summary>
		/// 兵在奔腾：复制
		/// </summary>
		ReinforceSwords = 28,

		/// <summary>
		/// 变异召唤2：封印禁术
		/// </summary>
		SealFeature = 29,

		/// <summary>
		/// 明册拾取：点亮变异
		/// </summary>
		GenerateBuff = 30,

		/// <summary>
		/// 变异镜像：复制
		/// </summary>
		ExtraMirror = 34,

        /// <summary>
        /// 穿透：默认2列
        /// </summary>
        Penetrate = 35,
    }
}
