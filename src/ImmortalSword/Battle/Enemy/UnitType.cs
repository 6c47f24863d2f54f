namespace ImmortalSword.Battle.Enemy {
    public enum UnitType {
        /// <summary>
        /// None is -1, so Normal is 0, Elite 1, Boss 2 and Prop 3.
        /// </summary>
        None = -1,
        /// <summary>
        /// 普通怪物
        /// </summary>
        Normal,
        /// <summary>
        /// 精英怪物
        /// </summary>
        Elite,
        /// <summary>
        /// Boss怪物
        /// </summary>
        Boss,
        /// <summary>
        /// 道具：不是真正的怪物
        /// </summary>
        Prop,
    }
}
