// Stand-in for the Unity engine's Camera and Screen (this machine has no Unity, and draws nothing): the
// camera maps between world and screen pixels as Unity's does, orthographic or perspective, filling the
// whole screen, looking along its transform's forward. The screen is 1080x1920 until SetResolution.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; private set; } = 1080;

        public static int height { get; private set; } = 1920;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public sealed partial class Camera : Behaviour
    {
        public bool orthographic;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;

        /// <summary>The first enabled camera on an active object tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (var obj in EngineLoop.SceneObjects(typeof(Camera), false))
                {
                    var cam = (Camera)obj;
                    if (cam.CompareTag("MainCamera")) return cam;
                }

                return null;
            }
        }

        public float aspect => (float)Screen.width / Screen.height;

        // Half the view's height and width at depth z (in front of the camera).
        private Vector2 HalfExtents(float z)
        {
            var halfHeight = orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(halfHeight * aspect, halfHeight);
        }

        /// <summary>Screen pixels (x, y) and, in z, the depth in world units in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var trans = transform;
            var local = Quaternion.Inverse(trans.rotation) * (position - trans.position);
            var half = HalfExtents(local.z);
            var x = half.x == 0f ? 0f : local.x / half.x;
            var y = half.y == 0f ? 0f : local.y / half.y;
            return new Vector3((x + 1f) * 0.5f * Screen.width, (y + 1f) * 0.5f * Screen.height, local.z);
        }

        /// <summary>The world point at screen pixels (x, y), position.z world units in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var half = HalfExtents(position.z);
            var x = (position.x / Screen.width * 2f - 1f) * half.x;
            var y = (position.y / Screen.height * 2f - 1f) * half.y;
            var trans = transform;
            return trans.position + trans.rotation * new Vector3(x, y, position.z);
        }

        /// <summary>A ray from the near plane through the screen point.</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            var origin = ScreenToWorldPoint(new Vector3(pos.x, pos.y, nearClipPlane));
            var direction = orthographic ? transform.forward : origin - transform.position;
            return new Ray(origin, direction);
        }
    }
}
