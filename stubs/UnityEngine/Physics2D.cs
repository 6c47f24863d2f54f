// Stand-in for the Unity engine's 2D physics (this machine has no Unity): plain geometry over the enabled
// colliders of active scene objects. Queries (CircleCast, OverlapCircle and their forms) answer as Unity
// does; the physics step (run by EngineLoop after FixedUpdate) moves each body by its velocity and sends
// OnCollisionEnter2D and OnTriggerEnter2D when two colliders start touching. A dynamic body stops at what it
// collides with, touches it in that step and slides along it; there is no other collision response: the game
// turns its bodies itself.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Unity's RaycastHit2D also exposes distance, fraction and centroid and converts to bool, true
    /// when a collider was hit; this stub keeps those values only in internal fields.
    /// </summary>
    public struct RaycastHit2D
    {
        internal Vector2 m_Centroid;
        internal Vector2 m_Point;
        internal Vector2 m_Normal;
        internal float m_Distance;
        internal float m_Fraction;
        internal Collider2D m_Collider;

        public Vector2 point => m_Point;

        public Vector2 normal => m_Normal;

        public Collider2D collider => m_Collider;
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        /// <summary>Colliders closer than this touch (Unity's default contact offset).</summary>
        private const float ContactOffset = 0.01f;

        private static readonly List<Collider2D> s_Colliders = new List<Collider2D>();
        private static readonly List<Rigidbody2D> s_Bodies = new List<Rigidbody2D>();
        private static readonly uint[] s_IgnoredLayers = new uint[32];
        private static HashSet<(int, int)> s_Touching = new HashSet<(int, int)>();

        static Physics2D()
        {
            EngineLoop.PhysicsStep += Simulate;
        }

        internal static void Register(Collider2D collider) => s_Colliders.Add(collider);

        internal static void Register(Rigidbody2D body) => s_Bodies.Add(body);

        /// <summary>Makes the two layers pass through each other (the project's layer collision matrix).</summary>
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore)
            {
                s_IgnoredLayers[layer1] |= 1u << layer2;
                s_IgnoredLayers[layer2] |= 1u << layer1;
            }
            else
            {
                s_IgnoredLayers[layer1] &= ~(1u << layer2);
                s_IgnoredLayers[layer2] &= ~(1u << layer1);
            }
        }

        private static bool Ignored(Collider2D a, Collider2D b) => (s_IgnoredLayers[a.gameObject.layer] & (1u << b.gameObject.layer)) != 0;

        private static List<Collider2D> LiveColliders()
        {
            s_Colliders.RemoveAll(c => c.m_Destroyed);
            var live = new List<Collider2D>();
            foreach (var c in s_Colliders)
            {
                if (c.IsLive) live.Add(c);
            }

            return live;
        }

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = Cast(origin, radius, direction, distance, layerMask);
            return hits.Count > 0 ? hits[0] : default;
        }

        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, radius, direction, distance, layerMask).ToArray();
        }

        public static int CircleCastNonAlloc(Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = Cast(origin, radius, direction, distance, layerMask);
            var count = Mathf.Min(hits.Count, results.Length);
            for (var i = 0; i < count; i++)
            {
                results[i] = hits[i];
            }

            return count;
        }

        /// <summary>Every collider the circle meets along the way, nearest first.</summary>
        private static List<RaycastHit2D> Cast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
        {
            var dir = direction.normalized;
            var hits = new List<RaycastHit2D>();
            foreach (var c in LiveColliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (!c.WorldShape.CircleCast(origin, radius, dir, distance, out var d, out var normal, out var point)) continue;
                hits.Add(new RaycastHit2D
                {
                    m_Centroid = origin + dir * d,
                    m_Point = point,
                    m_Normal = normal,
                    m_Distance = d,
                    m_Fraction = distance > 0f && !float.IsInfinity(distance) ? d / distance : 0f,
                    m_Collider = c,
                });
            }

            return hits.OrderBy(h => h.m_Distance).ToList();
        }

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            var found = Overlap(point, radius, layerMask);
            return found.Count > 0 ? found[0] : null;
        }

        private static List<Collider2D> Overlap(Vector2 point, float radius, int layerMask)
        {
            var found = new List<Collider2D>();
            foreach (var c in LiveColliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.WorldShape.CircleSeparation(point, radius, out _, out _) <= 0f) found.Add(c);
            }

            return found;
        }

        private static RigidbodyType2D TypeOf(Rigidbody2D body) => body == null ? RigidbodyType2D.Static : body.bodyType;

        /// <summary>Non-trigger colliders collide when at least one of their bodies is dynamic.</summary>
        private static bool Collide(Rigidbody2D a, Rigidbody2D b)
        {
            return TypeOf(a) == RigidbodyType2D.Dynamic || TypeOf(b) == RigidbodyType2D.Dynamic;
        }

        /// <summary>One physics step: move the bodies, then report the pairs that began to touch.</summary>
        private static void Simulate(float deltaTime)
        {
            var colliders = LiveColliders();
            var bodies = new Rigidbody2D[colliders.Count];
            for (var i = 0; i < colliders.Count; i++)
            {
                bodies[i] = colliders[i].attachedRigidbody;
            }

            var moves = new Dictionary<Rigidbody2D, Vector2>();
            var stops = new Dictionary<(int, int), (Collider2D own, Vector2 normal, Vector2 point)>();
            s_Bodies.RemoveAll(b => b.m_Destroyed);
            foreach (var body in s_Bodies.ToArray())
            {
                if (!body.IsLive || body.bodyType == RigidbodyType2D.Static || body.velocity == Vector2.zero) continue;
                var start = body.position;
                // Velocity is never changed during the step, unlike in Unity. There is no gravity,
                // drag or mass, and a contact leaves the velocity as it was. Unity pulls dynamic
                // bodies down by gravity and takes away the part of the velocity that goes into a
                // surface. Here, a body stopped at a collider keeps pressing into it on every
                // later step.
                var move = body.velocity * deltaTime;
                var stop = default((Collider2D own, Collider2D other, Vector2 normal, Vector2 point));
                // Only a dynamic body's own move is checked. Unity also pushes a dynamic body
                // aside when a kinematic body moves into it, but here the kinematic body passes
                // through.
                var fraction = body.bodyType == RigidbodyType2D.Dynamic ? SweepFraction(body, move, colliders, bodies, out stop) : 1f;
                if (fraction < 1f)
                {
                    // Stopped at a collider, the body touches it in this step, and slides along it for the rest of
                    // the move, as the contact takes away the part of the move that goes into the collider.
                    var normal = stop.normal;
                    stops[Key(stop.own, stop.other)] = (stop.own, normal, stop.point);
                    var rest = move * (1f - fraction);
                    rest -= normal * Mathf.Min(0f, Vector2.Dot(rest, normal));
                    move *= fraction;
                    body.position = start + move;
                    if (rest.sqrMagnitude > 0f) move += rest * SweepFraction(body, rest, colliders, bodies, out _);
                }

                body.position = start + move;
                moves[body] = move;
            }

            var touching = new HashSet<(int, int)>();
            var began = new List<(Collider2D a, Collider2D b, Vector2 normal, Vector2 point, float separation)>();
            var shapes = colliders.Select(c => c.WorldShape).ToArray();
            for (var i = 0; i < colliders.Count; i++)
            {
                for (var j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    Rigidbody2D bodyA = bodies[i], bodyB = bodies[j];
                    if ((bodyA == null && bodyB == null) || bodyA == bodyB || Ignored(a, b)) continue;
                    var trigger = a.isTrigger || b.isTrigger;
                    if (!trigger && !Collide(bodyA, bodyB)) continue;

                    var separation = shapes[i].Separation(shapes[j], out var normal, out var point);
                    var touches = trigger ? separation < 0f : separation <= ContactOffset;
                    if (!touches && trigger)
                    {
                        touches = SweptThrough(shapes[i], bodyA, shapes[j], moves) || SweptThrough(shapes[j], bodyB, shapes[i], moves);
                    }

                    var key = Key(a, b);
                    if (!touches && stops.TryGetValue(key, out var stop))
                    {
                        (touches, separation, point) = (true, 0f, stop.point);
                        normal = stop.own == a ? stop.normal : -stop.normal;
                    }

                    if (!touches) continue;
                    touching.Add(key);
                    if (!s_Touching.Contains(key)) began.Add((a, b, normal, point, separation));
                }
            }

            s_Touching = touching;
            // Only pairs that begin to touch are reported. Unlike Unity, this stub never sends
            // OnCollisionStay2D, OnCollisionExit2D, OnTriggerStay2D or OnTriggerExit2D.
            foreach (var (a, b, normal, point, separation) in began)
            {
                if (a.isTrigger || b.isTrigger)
                {
                    Notify(a, "OnTriggerEnter2D", b);
                    Notify(b, "OnTriggerEnter2D", a);
                }
                else
                {
                    Notify(a, "OnCollisionEnter2D", NewCollision(a, b, normal, point, separation));
                    Notify(b, "OnCollisionEnter2D", NewCollision(b, a, -normal, point, separation));
                }
            }
        }

        private static (int, int) Key(Collider2D a, Collider2D b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x, y) : (y, x);
        }

        /// <summary>
        /// How much of its move a dynamic body makes before one of its circle colliders touches a collider it
        /// collides with, and where: the two colliders, the normal of the one touched and the point. A collider
        /// it already overlaps does not hold it back.
        /// </summary>
        private static float SweepFraction(Rigidbody2D body, Vector2 move, List<Collider2D> colliders, Rigidbody2D[] bodies,
            out (Collider2D own, Collider2D other, Vector2 normal, Vector2 point) stop)
        {
            stop = default;
            var length = move.magnitude;
            var dir = move / length;
            var allowed = length;
            for (var i = 0; i < colliders.Count; i++)
            {
                var own = colliders[i];
                // Only circle colliders are swept, so a dynamic body's box colliders pass through
                // everything. In Unity, every collider shape on a dynamic body stops at what it
                // collides with.
                if (bodies[i] != body || own.isTrigger || !(own is CircleCollider2D)) continue;
                var circle = own.WorldShape;
                for (var j = 0; j < colliders.Count; j++)
                {
                    var other = colliders[j];
                    if (bodies[j] == body || other.isTrigger || !Collide(body, bodies[j]) || Ignored(own, other)) continue;
                    var shape = other.WorldShape;
                    // A collider that the circle already overlaps by more than Shape2D.Tolerance
                    // is skipped, so overlapping colliders are never pushed apart. Unity separates
                    // overlapping dynamic colliders.
                    if (shape.CircleSeparation(circle.Center, circle.Radius, out _, out _) < -Shape2D.Tolerance) continue;
                    if (!shape.CircleCast(circle.Center, circle.Radius, dir, allowed, out var d, out _, out var point)) continue;
                    allowed = d;
                    shape.CircleSeparation(circle.Center + dir * d, circle.Radius, out var normal, out _);
                    stop = (own, other, normal, point);
                }
            }

            return allowed / length;
        }

        /// <summary>Whether a moved body's circle passed over the shape during this step's move.</summary>
        private static bool SweptThrough(Shape2D moved, Rigidbody2D body, Shape2D other, Dictionary<Rigidbody2D, Vector2> moves)
        {
            if (!moved.IsCircle || body == null || !moves.TryGetValue(body, out var move)) return false;
            var length = move.magnitude;
            if (length == 0f) return false;
            return other.CircleCast(moved.Center - move, moved.Radius, move / length, length, out _, out _, out _);
        }

        private static Collision2D NewCollision(Collider2D self, Collider2D other, Vector2 normal, Vector2 point, float separation)
        {
            var contact = new ContactPoint2D
            {
                m_Point = point,
                m_Normal = normal,
                m_Separation = separation,
                m_Collider = other,
                m_OtherCollider = self,
            };
            return new Collision2D
            {
                m_Collider = other,
                m_OtherCollider = self,
                m_Rigidbody = other.attachedRigidbody,
                m_OtherRigidbody = self.attachedRigidbody,
                m_Contacts = new[] { contact },
            };
        }

        /// <summary>Sends the message to the collider's object and, if elsewhere, its body's object.</summary>
        private static void Notify(Collider2D self, string message, object arg)
        {
            var targets = new List<GameObject> { self.gameObject };
            var body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject) targets.Add(body.gameObject);
            foreach (var go in targets)
            {
                if (go.m_Destroyed || !go.activeInHierarchy) continue;
                foreach (var c in go.m_Components.ToArray())
                {
                    // As in Unity, disabled behaviours get collision messages too.
                    if (c is MonoBehaviour b && !b.m_Destroyed) EngineLoop.Send(b, message, arg);
                }
            }
        }
    }
}
