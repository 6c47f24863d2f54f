// Stand-in for the Unity engine's 2D collision geometry (this machine has no Unity): a collider's shape in
// world space (a circle, or a box turned about z), the distance from a circle to it, overlap of two shapes
// and the sweep of a circle along a direction, as Physics2D's casts and steps need them.
namespace UnityEngine
{
    internal struct Shape2D
    {
        /// <summary>Two shapes this close count as touching (float rounding of a body stopped at contact).</summary>
        internal const float Tolerance = 0.001f;

        internal bool IsCircle;
        internal Vector2 Center;
        internal float Radius;
        internal Vector2 Half;
        internal Vector2 AxisX;

        internal Vector2 AxisY => new Vector2(-AxisX.y, AxisX.x);

        internal static Shape2D Circle(Vector2 center, float radius) => new Shape2D { IsCircle = true, Center = center, Radius = radius };

        internal static Shape2D Box(Vector2 center, Vector2 half, Vector2 axisX) => new Shape2D { Center = center, Half = half, AxisX = axisX };

        private Vector2 ToLocal(Vector2 p)
        {
            var d = p - Center;
            return new Vector2(Vector2.Dot(d, AxisX), Vector2.Dot(d, AxisY));
        }

        private Vector2 ToWorldDir(Vector2 v) => AxisX * v.x + AxisY * v.y;

        private Vector2 ToWorld(Vector2 p) => Center + ToWorldDir(p);

        /// <summary>
        /// Signed gap between a circle (center p, radius r) and this shape: negative when they overlap. The
        /// normal points from the shape towards p; the point is the nearest one on the shape's surface.
        /// </summary>
        internal float CircleSeparation(Vector2 p, float r, out Vector2 normal, out Vector2 point)
        {
            if (IsCircle)
            {
                var d = p - Center;
                var len = d.magnitude;
                normal = len > 1e-6f ? d / len : Vector2.up;
                point = Center + normal * Radius;
                return len - Radius - r;
            }

            var q = ToLocal(p);
            var closest = new Vector2(Mathf.Clamp(q.x, -Half.x, Half.x), Mathf.Clamp(q.y, -Half.y, Half.y));
            var delta = q - closest;
            var dist = delta.magnitude;
            if (dist > 1e-6f)
            {
                normal = ToWorldDir(delta / dist);
                point = ToWorld(closest);
                return dist - r;
            }

            // The center is inside the box: push out through the nearest face.
            var dx = Half.x - Mathf.Abs(q.x);
            var dy = Half.y - Mathf.Abs(q.y);
            if (dx < dy)
            {
                var s = q.x < 0f ? -1f : 1f;
                normal = ToWorldDir(new Vector2(s, 0f));
                point = ToWorld(new Vector2(s * Half.x, q.y));
                return -dx - r;
            }
            else
            {
                var s = q.y < 0f ? -1f : 1f;
                normal = ToWorldDir(new Vector2(0f, s));
                point = ToWorld(new Vector2(q.x, s * Half.y));
                return -dy - r;
            }
        }

        /// <summary>
        /// Signed gap between this shape and another: negative when they overlap. The normal points from
        /// other towards this shape; the point is where they touch.
        /// </summary>
        internal float Separation(Shape2D other, out Vector2 normal, out Vector2 point)
        {
            if (IsCircle)
            {
                return other.CircleSeparation(Center, Radius, out normal, out point);
            }

            if (other.IsCircle)
            {
                var sep = CircleSeparation(other.Center, other.Radius, out var n, out point);
                normal = -n;
                return sep;
            }

            return BoxSeparation(other, out normal, out point);
        }

        // Separating axes of two boxes: the largest gap along the four face normals.
        private float BoxSeparation(Shape2D other, out Vector2 normal, out Vector2 point)
        {
            var best = float.NegativeInfinity;
            normal = Vector2.up;
            foreach (var axis in new[] { AxisX, AxisY, other.AxisX, other.AxisY })
            {
                var gap = Mathf.Abs(Vector2.Dot(Center - other.Center, axis)) - Extent(axis) - other.Extent(axis);
                if (gap > best)
                {
                    best = gap;
                    normal = Vector2.Dot(Center - other.Center, axis) >= 0f ? axis : -axis;
                }
            }

            // The corner of this box that reaches furthest towards the other.
            point = Center;
            var deepest = float.PositiveInfinity;
            for (var i = 0; i < 4; i++)
            {
                var corner = ToWorld(new Vector2((i & 1) == 0 ? -Half.x : Half.x, (i & 2) == 0 ? -Half.y : Half.y));
                var along = Vector2.Dot(corner, normal);
                if (along < deepest)
                {
                    deepest = along;
                    point = corner;
                }
            }

            return best;
        }

        private float Extent(Vector2 axis)
        {
            if (IsCircle) return Radius;
            return Half.x * Mathf.Abs(Vector2.Dot(AxisX, axis)) + Half.y * Mathf.Abs(Vector2.Dot(AxisY, axis));
        }

        /// <summary>
        /// Sweeps a circle from origin along dir (a unit vector, or zero) up to maxDistance. A circle that
        /// starts overlapping the shape (or touching it and moving into it) hits at distance 0 with the
        /// normal opposite dir, as Unity reports it; one that touches and moves away does not hit. The
        /// centroid is where the circle's center stands at the hit.
        /// </summary>
        internal bool CircleCast(Vector2 origin, float r, Vector2 dir, float maxDistance, out float distance, out Vector2 normal, out Vector2 point)
        {
            distance = 0f;
            var sep = CircleSeparation(origin, r, out var n, out point);
            if (sep < -Tolerance || (sep <= Tolerance && Vector2.Dot(dir, n) < 0f))
            {
                normal = -dir;
                return true;
            }

            normal = Vector2.zero;
            if (sep <= Tolerance || dir.sqrMagnitude == 0f) return false;

            var t = IsCircle ? SweepCircle(origin, r, dir) : SweepBox(origin, r, dir);
            if (t < 0f || t > maxDistance) return false;

            distance = t;
            CircleSeparation(origin + dir * t, r, out normal, out point);
            return true;
        }

        private float SweepCircle(Vector2 origin, float r, Vector2 dir)
        {
            var m = origin - Center;
            var sum = r + Radius;
            var b = Vector2.Dot(m, dir);
            var c = Vector2.Dot(m, m) - sum * sum;
            if (c > 0f && b > 0f) return -1f;
            var disc = b * b - c;
            if (disc < 0f) return -1f;
            return -b - Mathf.Sqrt(disc);
        }

        // The box grown by r (the two crossed rectangles and the four rounded corners), entered by a ray.
        private float SweepBox(Vector2 origin, float r, Vector2 dir)
        {
            var o = ToLocal(origin);
            var d = new Vector2(Vector2.Dot(dir, AxisX), Vector2.Dot(dir, AxisY));
            var best = Nearest(-1f, RayBox(o, d, new Vector2(Half.x + r, Half.y)));
            best = Nearest(best, RayBox(o, d, new Vector2(Half.x, Half.y + r)));
            if (r > 0f)
            {
                for (var i = 0; i < 4; i++)
                {
                    var corner = new Vector2((i & 1) == 0 ? -Half.x : Half.x, (i & 2) == 0 ? -Half.y : Half.y);
                    best = Nearest(best, RayCircle(o - corner, d, r));
                }
            }

            return best;
        }

        private static float Nearest(float a, float b)
        {
            if (a < 0f) return b;
            if (b < 0f) return a;
            return Mathf.Min(a, b);
        }

        private static float RayBox(Vector2 o, Vector2 d, Vector2 half)
        {
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            for (var i = 0; i < 2; i++)
            {
                float oi = i == 0 ? o.x : o.y, di = i == 0 ? d.x : d.y, h = i == 0 ? half.x : half.y;
                if (Mathf.Abs(di) < 1e-9f)
                {
                    if (oi < -h || oi > h) return -1f;
                    continue;
                }

                var t1 = (-h - oi) / di;
                var t2 = (h - oi) / di;
                if (t1 > t2) (t1, t2) = (t2, t1);
                tMin = Mathf.Max(tMin, t1);
                tMax = Mathf.Min(tMax, t2);
            }

            return tMin <= tMax && tMin >= 0f ? tMin : -1f;
        }

        private static float RayCircle(Vector2 m, Vector2 d, float r)
        {
            var b = Vector2.Dot(m, d);
            var c = Vector2.Dot(m, m) - r * r;
            var disc = b * b - c;
            if (disc < 0f) return -1f;
            var t = -b - Mathf.Sqrt(disc);
            return t >= 0f ? t : -1f;
        }
    }
}
