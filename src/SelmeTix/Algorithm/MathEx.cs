namespace SelmeTix.Algorithm
{
    /// <summary>
    /// 数学算法拓展
    /// </summary>
    public static class MathEx
    {
        /// <summary>
        /// 将整数值限制在min和max的范围内
        /// </summary>
        /// <param name="x">被限制的整数值</param>
        /// <param name="min">限制的最大下界</param>
        /// <param name="max">限制的最大上界</param>
        /// <returns>处理后的整数值</returns>
        public static int Clamp(int x, int min, int max)
        {
            // When min > max, min wins for values below min and max wins for values above it.
            if (x < min)
            {
                return min;
            }

            if (max < x)
            {
                return max;
            }

            return x;
        }
    }
}
