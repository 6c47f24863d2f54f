/*
 * Formats a number as plain text below 1000; larger values are divided down to thousands or
 * millions and formatted fixed-point with a K or M suffix.
 */
namespace ImmortalSword.Common
{
    public static class LargeNumber
    {
        public static string Format(double num)
        {
            if (num < 1000)
            {
                return num.ToString();
            }
            else if (num >= 1000 && num < 1000000)
            {
                return (num / 1000).ToString("F") + "K";
            }
            else if (num >= 1000000)
            {
                return (num /1000000).ToString("F")+"M";
            }
            else
            {
                // Only NaN reaches this branch, because every other value satisfies one of the
                // comparisons above.
                return num.ToString();
            }
        }
    }
}
