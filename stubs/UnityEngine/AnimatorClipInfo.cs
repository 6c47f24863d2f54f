// Stand-in for the Unity engine's animation clips as an Animator reports them (this machine has no Unity,
// and animates nothing): each state of the stand-in's controller plays one clip named after the state.
namespace UnityEngine
{
    public sealed class AnimationClip : Object
    {
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
    }

    public sealed partial class Animator
    {
        /// <summary>
        /// The clips of the layer's current state: the state last played, or the controller's first (default)
        /// state when none was; none without a controller or on another layer.
        /// </summary>
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            var controller = runtimeAnimatorController;
            if (layerIndex != 0 || controller == null || controller.m_Names.Length == 0) return new AnimatorClipInfo[0];
            var state = controller.m_Names[0];
            foreach (var name in controller.m_Names)
            {
                if (m_State == StringToHash(name) || m_State == StringToHash("Base Layer." + name)) state = name;
            }

            return new[] { new AnimatorClipInfo { clip = new AnimationClip { name = state } } };
        }
    }
}
