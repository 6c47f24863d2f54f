namespace ImmortalSword.Battle.Enemy.Prop {
    /// <summary>
    /// Explicit values are out of order, with Mirror 36 listed before RandomReflect 12.
    /// </summary>
    public enum PropType {
        /// <summary>
        /// Zero is None, so a default-initialised PropType names no pickup.
        /// </summary>
        None = 0,
        /// <summary>
        /// 横向打击
        /// </summary>
        LineHit = 10,
        /// <summary>
        /// 纵向打击
        /// </summary>
        ColumnHit = 11,
        /// <summary>
        /// 火神
        /// </summary>
        Fire = 33,
        /// <summary>
        /// 拾取：变异-镜像点亮
        /// </summary>
        Mirror = 36,
        /// <summary>
        /// 随机反射
        /// </summary>
        RandomReflect = 12,
        /// <summary>
        /// 分裂
        /// </summary>
        Split = 13,
        /// <summary>
        /// 吞噬
        /// </summary>
        Devour = 14,
        /// <summary>
        /// 兵团召唤
        /// </summary>
        Add = 27,
        /// <summary>
        /// 强化
        /// </summary>
        Reinforce = 28,
        /// <summary>
        /// 雷电
        /// </summary>
        Lightning = 31,
        /// <summary>
        /// 龙卷风
        /// </summary>
        Tornado = 32,
    }
}
