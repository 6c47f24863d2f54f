// Stand-in for the Unity engine's 2D physics components (this machine has no Unity): circle and box
// colliders as plain geometry in world space (offset and size scaled by the transform, boxes turned
// about z), and Rigidbody2D bodies that Physics2D moves by their velocity in each physics step.
namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        internal Collider2D()
        {
            Physics2D.Register(this);
        }

        /// <summary>The body the collider moves with: the nearest Rigidbody2D on its object or above it.</summary>
        public Rigidbody2D attachedRigidbody => m_GameObject.GetComponentInParent<Rigidbody2D>();

        /// <summary>Part of the physics world: enabled, on an active scene object, its body simulated.</summary>
        internal bool IsLive
        {
            get
            {
                if (m_Destroyed || !m_Enabled || !m_GameObject.activeInHierarchy || m_GameObject.IsAsset) return false;
                var body = attachedRigidbody;
                return body == null || body.simulated;
            }
        }

        internal Vector2 WorldCenter => transform.TransformPoint(offset);

        internal virtual Shape2D WorldShape => default;
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        /// <summary>Unity scales the radius by the larger of the x and y scales.</summary>
        internal override Shape2D WorldShape
        {
            get
            {
                var scale = transform.lossyScale;
                return Shape2D.Circle(WorldCenter, radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y)));
            }
        }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override Shape2D WorldShape
        {
            get
            {
                var trans = transform;
                var scale = trans.lossyScale;
                var half = new Vector2(size.x * Mathf.Abs(scale.x), size.y * Mathf.Abs(scale.y)) * 0.5f;
                Vector2 axisX = trans.rotation * Vector3.right;
                return Shape2D.Box(WorldCenter, half, axisX.sqrMagnitude > 0f ? axisX.normalized : Vector2.right);
            }
        }
    }

    public enum RigidbodyType2D
    {
        Dynamic,
        Kinematic,
        Static,
    }

    /// <summary>
    /// A body moved by its velocity in each physics step. There are no forces or collision response: the
    /// game turns its bodies itself. A dynamic body stops where its collider first touches a collider it
    /// collides with (it cannot pass through one); a kinematic body passes through everything.
    /// </summary>
    public sealed class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public bool simulated = true;
        public RigidbodyType2D bodyType;

        internal Rigidbody2D()
        {
            Physics2D.Register(this);
        }

        public bool isKinematic
        {
            get => bodyType == RigidbodyType2D.Kinematic;
            set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic;
        }

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        internal bool IsLive => !m_Destroyed && simulated && m_GameObject.activeInHierarchy && !m_GameObject.IsAsset;
    }

    public struct ContactPoint2D
    {
        internal Vector2 m_Point;
        internal Vector2 m_Normal;
        internal float m_Separation;
        internal Collider2D m_Collider;
        internal Collider2D m_OtherCollider;

        public Vector2 point => m_Point;

        /// <summary>The surface normal at the contact, pointing from collider towards otherCollider.</summary>
        public Vector2 normal => m_Normal;
    }

    /// <summary>A collision as one side sees it: collider is the other side.</summary>
    public class Collision2D
    {
        internal Collider2D m_Collider;
        internal Collider2D m_OtherCollider;
        internal Rigidbody2D m_Rigidbody;
        internal Rigidbody2D m_OtherRigidbody;
        internal ContactPoint2D[] m_Contacts;

        public Collider2D collider => m_Collider;

        public ContactPoint2D GetContact(int index) => m_Contacts[index];
    }
}
