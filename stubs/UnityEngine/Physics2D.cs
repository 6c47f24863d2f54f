// Stand-in for the Unity engine's 2D physics components (this machine has no Unity).
namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger;
    }

    public sealed class Rigidbody2D : Component
    {
    }
}
