// Stand-in for FairyGUI's ToolSet (this machine has no Unity UI): the rect and UV helpers, as FairyGUI
// computes them.
using UnityEngine;

namespace FairyGUI.Utils
{
    public static class ToolSet
    {
        /// <summary>The overlap of the two rects; an empty rect at 0 when they do not overlap.</summary>
        public static Rect Intersection(ref Rect rect1, ref Rect rect2)
        {
            if (rect1.width == 0 || rect1.height == 0 || rect2.width == 0 || rect2.height == 0)
                return new Rect(0, 0, 0, 0);

            var left = Mathf.Max(rect1.xMin, rect2.xMin);
            var right = Mathf.Min(rect1.xMax, rect2.xMax);
            var top = Mathf.Max(rect1.yMin, rect2.yMin);
            var bottom = Mathf.Min(rect1.yMax, rect2.yMax);
            if (left > right || top > bottom) return new Rect(0, 0, 0, 0);
            return Rect.MinMaxRect(left, top, right, bottom);
        }

        /// <summary>Turns the UVs a quarter within the base UV rect, for a texture packed rotated in its atlas.</summary>
        public static void RotateUV(Vector2[] uv, ref Rect baseUVRect)
        {
            var xMin = Mathf.Min(baseUVRect.xMin, baseUVRect.xMax);
            var yMin = baseUVRect.yMin;
            var yMax = baseUVRect.yMax;
            if (yMin > yMax)
            {
                yMin = yMax;
                yMax = baseUVRect.yMin;
            }

            for (var i = 0; i < uv.Length; i++)
            {
                var m = uv[i];
                var tmp = m.y;
                m.y = yMin + m.x - xMin;
                m.x = xMin + yMax - tmp;
                uv[i] = m;
            }
        }
    }
}
