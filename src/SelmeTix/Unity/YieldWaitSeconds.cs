using UnityEngine;

namespace SelmeTix.Unity
{
    /// <summary>
    /// Reusable timed wait for coroutines: Reset starts a new wait on the same object.
    /// </summary>
    public class YieldWaitSeconds : CustomYieldInstruction
    {
        private float _until;
        private bool _unscaled;

        public YieldWaitSeconds(float seconds, bool unscaled)
        {
            Reset(seconds, unscaled);
        }

        public void Reset(float seconds, bool unscaled)
        {
            _unscaled = unscaled;
            _until = Now + seconds;
        }

        private float Now => _unscaled ? UnityEngine.Time.unscaledTime : UnityEngine.Time.time;

        public override bool keepWaiting => Now < _until;
    }
}
