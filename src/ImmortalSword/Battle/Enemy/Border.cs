/*
 * Gives an enemy a collider-backed outline whose state decides how a sword hit is scored. SetType
 * records the BorderType and shows or hides the normal, weak and shield sprites to match. Both
 * BeHit overloads map that same type to a HitResult, and the overload that takes a point also
 * tests whether the hit falls inside the angular hole. Awake must run before any other call, since
 * it caches the transform, the starting material and the collider and applies the Normal type.
 * Rotate drives a Timer interval that turns this transform and viewNode together, and SetSize
 * scales both, so the two stay in step.
 */
using UnityEngine;

namespace ImmortalSword.Battle.Enemy
{
    [RequireComponent(typeof(Collider2D))]
    public class Border : MonoBehaviour
    {
        private const float RotateSpeed = 90f;

        [SerializeField] private ShapeType shapeType;

        [SerializeField] private Transform viewNode;
        [SerializeField] private SpriteRenderer sprNormal;
        [SerializeField] private SpriteRenderer sprWeak;
        [SerializeField] private SpriteRenderer sprShield;
        /// <summary>
        /// Allowed hit angle range in degrees, with x as the lower bound and y as the upper,
        /// measured by HitHole from viewNode's up direction and positive counterclockwise. A hit
        /// can only match when x &lt;= y, and the zero default leaves a single exact angle.
        /// </summary>
        [SerializeField] private Vector2 hole = Vector2.zero;

        private Transform _trans;
        private Material _defaultMat;
        /// <summary>
        /// Timer handle for the rotation interval. A value of 0 means no interval is running, which
        /// StopRotate checks before cancelling.
        /// </summary>
        private uint _rotateTimer;
        private System.Action<float> _onUpdateRotation;
        private BorderType _borderType;
        private bool _hasWeakness;
        private bool _hasStrengthen;

        public Collider2D Collider { get; private set; }
        public Transform ViewNode => viewNode;
        public ShapeType ShapeType => shapeType;
        public Quaternion LocalRotation => _trans.localRotation;

        private void Awake()
        {
            _trans = transform;
            // Taken before any SetMaterial call, so RevertMaterial can restore it.
            _defaultMat = sprNormal.sharedMaterial;
            Collider = GetComponent<Collider2D>();
            SetType(BorderType.Normal);
        }

        public void SetSize(float size)
        {
            var vSize = Vector3.one * size;
            _trans.localScale = vSize;
            viewNode.localScale = vSize;
        }

        public void Rotate()
        {
            // The delegate is cached so that repeated Rotate calls do not allocate a new one. A
            // repeated call replaces the running timer, so the border never spins twice.
            _onUpdateRotation ??= UpdateRotation;
            StopRotate();
            _rotateTimer = SelmeTix.Time.Timer.SetInterval(0, _onUpdateRotation);
        }

        public void StopRotate()
        {
            if (_rotateTimer > 0)
            {
                SelmeTix.Time.Timer.CancelInterval(ref _rotateTimer);
            }
        }

        public void SetMaterial(Material mat)
        {
            sprNormal.sharedMaterial = mat;
        }

        public void RevertMaterial()
        {
            sprNormal.sharedMaterial = _defaultMat;
        }

        public void SetColliderEnable(bool value)
        {
            Collider.enabled = value;
        }

        /// <summary>
        /// Turns by RotateSpeed degrees per unit of deltaTime, so with deltaTime in seconds a full
        /// turn takes 4 seconds. viewNode and this transform are turned by the same angle, which
        /// keeps the hole measured from viewNode in line with the collider on this object.
        /// </summary>
        private void UpdateRotation(float deltaTime)
        {
            viewNode.Rotate(Vector3.forward, RotateSpeed * deltaTime);
            _trans.Rotate(Vector3.forward, RotateSpeed * deltaTime);
        }

        private void UpdateNormalBorder()
        {
            var active = _borderType != BorderType.BrokenShield;
            sprNormal.gameObject.SetActive(active);
        }

        private void UpdateWeakBorder()
        {
            var active = _borderType == BorderType.WeakSpot || _borderType == BorderType.BrokenShield;
            sprWeak.gameObject.SetActive(active);
        }

        private void UpdateShieldBorder()
        {
            var active = _borderType == BorderType.Shield || _borderType == BorderType.BrokenShield;
            sprShield.gameObject.SetActive(active);
        }

        /// <summary>
        /// Sprite visibility per type: Normal shows only the normal sprite, WeakSpot adds the weak
        /// one, and Shield adds the shield one. BrokenShield hides the normal sprite and shows both
        /// the weak and shield sprites.
        /// </summary>
        public void SetType(BorderType type)
        {
            _borderType = type;
            UpdateNormalBorder();
            UpdateWeakBorder();
            UpdateShieldBorder();
        }

        private bool HitHole(Vector3 hitPoint)
        {
            // Signed angle from viewNode's up direction to the hit offset. Vector2.Angle gives 0
            // to 180, and the sign of the cross product's z makes clockwise offsets negative.
            // Example: with up at (0,1), a hit straight to the left gives z = +1 and theta = +90,
            // while straight right gives -90. With hole (-30,30), a hit 20 degrees to the left is
            // inside and one 45 degrees to the right is not.
            var up = ViewNode.up;
            var target = hitPoint - _trans.position;
            var theta = Vector2.Angle(up, target);
            if (Vector3.Cross(up, target).z < 0)
            {
                theta = -theta;
            }

            return theta >= hole.x && theta <= hole.y;
        }

        /// <summary>
        /// Scoring by type: Normal always scores Normal and Shield always scores Blocked.
        /// BrokenShield scores Precise only through the hole and Blocked elsewhere. WeakSpot scores
        /// Critical through the hole and Normal elsewhere.
        /// </summary>
        public HitResult BeHit(Vector3 point)
        {
            switch (_borderType)
            {
                case BorderType.Normal:
                    return HitResult.Normal;
                case BorderType.Shield:
                    return HitResult.Blocked;
                case BorderType.BrokenShield:
                    if (!HitHole(point))
                    {
                        return HitResult.Blocked;
                    }

                    return HitResult.Precise;
                case BorderType.WeakSpot:
                    return HitHole(point) ? HitResult.Critical : HitResult.Normal;
                default:
                    return HitResult.Normal;
            }
        }

        /// <summary>
        /// Without a contact point the hole cannot be tested, so only Shield blocks here.
        /// BrokenShield and WeakSpot both score Normal.
        /// </summary>
        public HitResult BeHit()
        {
            switch (_borderType)
            {
                case BorderType.Normal:
                case BorderType.BrokenShield:
                    return HitResult.Normal;
                case BorderType.Shield:
                    return HitResult.Blocked;
                default:
                    return HitResult.Normal;
            }
        }
    }
}
