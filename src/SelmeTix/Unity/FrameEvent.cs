/*
 * Collapses any number of Invoke calls within one frame into a single call of the action, run
 * later through a zero-delay Timer timeout.
 */
using System;

namespace SelmeTix.Unity
{
    /// <summary>
    /// 单帧事件
    /// </summary>
    public struct FrameEvent
    {
        private readonly Action _act;

        private readonly Action _onInvokeTimeout;

        private int _invokeFrame;

        public FrameEvent(Action act)
        {
            // Assigns the whole struct first so every field is set before this is used to create
            // the method delegate. That delegate binds a boxed copy, which only needs _act.
            this = default(FrameEvent);
            this._act = act;
            this._onInvokeTimeout = this.OnInvokeTimeout;
            this._invokeFrame = 0;
        }

        public void Invoke()
        {
            var frame = UnityEngine.Time.frameCount;
            if (frame == this._invokeFrame)
            {
                return;
            }

            this._invokeFrame = frame;
            SelmeTix.Time.Timer.SetTimeout(0f, this._onInvokeTimeout);
        }


        private void OnInvokeTimeout()
        {
            this._act?.Invoke();
        }
    }
}
