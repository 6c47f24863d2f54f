namespace SelmeTix.Tween
{
    /// <summary>
    /// Easing functions over t in [0, 1], usable as Func&lt;float, float&gt;.
    /// </summary>
    public static class Curve
    {
        public static float Linear(float t) => t;

        public static float EaseIn(float t) => t * t;

        public static float EaseOut(float t) => t * (2f - t);

        public static float EaseInOut(float t) => t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;

        /// <summary>
        /// Overshoots past 1 near the end, then settles.
        /// </summary>
        public static float EaseOutBack(float t)
        {
            const float c1 = 1.70158f;
            const float c3 = c1 + 1f;
            var u = t - 1f;
            return 1f + c3 * u * u * u + c1 * u * u;
        }
    }
}
