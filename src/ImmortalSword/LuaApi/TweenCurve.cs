namespace ImmortalSword.LuaApi {
    /// <summary>
    /// Members take implicit values 0 to 3, so reordering changes stored numbers.
    /// </summary>
    public enum TweenCurve {
        Linear, // 线性
        EaseIn, // 加速
        EaseOut, // 减速
        EaseInOut, // 平滑
    }
}
