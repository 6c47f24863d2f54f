namespace ImmortalSword.Battle.Player {
    /// <summary>
    /// With no explicit values, Idle is 0 and the default, and EmitPhysic is 3.
    /// </summary>
    public enum SwordState {
        /// <summary>
        /// 闲置：移动中，未开始
        /// </summary>
        Idle,
        /// <summary>
        /// 预备：等待开始
        /// </summary>
        Ready,
        /// <summary>
        /// 发射中：tween
        /// </summary>
        EmitTween,
        /// <summary>
        /// 发射中：physics
        /// </summary>
        EmitPhysic,
    }
}
