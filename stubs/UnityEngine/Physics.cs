// Stand-in for the Unity engine's 3D physics (this machine has no Unity): Physics.Raycast against the
// enabled box colliders of active scene objects, each a box in its transform's space (moved, turned and
// scaled with it), as the touch plane needs.
namespace UnityEngine
{
    public struct Ray
    {
        private Vector3 m_Origin;
        private Vector3 m_Direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            m_Origin = origin;
            m_Direction = direction.normalized;
        }

        public Vector3 origin
        {
            get => m_Origin;
            set => m_Origin = value;
        }

        public Vector3 direction
        {
            get => m_Direction;
            set => m_Direction = value.normalized;
        }

        public Vector3 GetPoint(float distance) => m_Origin + m_Direction * distance;
    }

    public struct RaycastHit
    {
        internal Vector3 m_Point;
        internal Vector3 m_Normal;
        internal float m_Distance;
        internal Collider m_Collider;

        public Vector3 point => m_Point;
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        /// <summary>Where the ray enters the box, if it does within maxDistance.</summary>
        internal bool Raycast(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            var trans = transform;
            // In the box's own space the ray keeps its parameter: distances stay world distances.
            var o = Components(trans.InverseTransformPoint(ray.origin) - center);
            var d = Components(trans.InverseTransformVector(ray.direction));
            var half = Components(size * 0.5f);
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            var axis = -1;
            for (var i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < -half[i] || o[i] > half[i]) return false;
                    continue;
                }

                var t1 = (-half[i] - o[i]) / d[i];
                var t2 = (half[i] - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tMin)
                {
                    tMin = t1;
                    axis = i;
                }

                tMax = Mathf.Min(tMax, t2);
            }

            // A ray that starts inside the box does not hit it, as in Unity.
            if (tMin > tMax || tMin < 0f || tMin > maxDistance || axis < 0) return false;

            // The face normal, carried to world space (through the inverse scale, as normals go).
            var scale = Components(trans.lossyScale);
            var n = new float[3];
            n[axis] = (d[axis] > 0f ? -1f : 1f) / (scale[axis] == 0f ? 1f : scale[axis]);
            hit.m_Distance = tMin;
            hit.m_Point = ray.GetPoint(tMin);
            hit.m_Normal = (trans.rotation * new Vector3(n[0], n[1], n[2])).normalized;
            hit.m_Collider = this;
            return true;
        }

        private static float[] Components(Vector3 v) => new[] { v.x, v.y, v.z };
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            var found = false;
            foreach (var obj in EngineLoop.SceneObjects(typeof(BoxCollider), false))
            {
                var box = (BoxCollider)obj;
                if (!box.enabled || (layerMask & (1 << box.gameObject.layer)) == 0) continue;
                if (!box.Raycast(ray, maxDistance, out var hit) || (found && hit.m_Distance >= hitInfo.m_Distance)) continue;
                hitInfo = hit;
                found = true;
            }

            return found;
        }
    }
}
