/*
 * Wraps C# delegates in a proxy for a Java response interface so that native code can report a
 * result back to Unity. When Java calls OnSuccess or OnFailed on the proxy, Unity routes the call
 * by name to the private methods here. Each of them starts a coroutine through Timer that waits
 * one frame and then chooses a delegate by error code.
 */
using System;
using System.Collections;
using SelmeTix.Time;
using UnityEngine;

namespace Native
{
    /// <summary>
    /// 可以作为原生回调参数的反射对象
    /// </summary>
    public class AndroidResponse : AndroidJavaProxy
    {
        /// <summary>
        /// android对应的class
        /// </summary>
        private const string AndroidClassName = "com.unity3d.player.UnityResponse";

        private readonly Action<string> _onSuccess;

        private readonly Action<int, string> _onResponse;

        public AndroidResponse(Action<int, string> onResponse) : base(AndroidClassName)
        {
            this._onSuccess = null;
            this._onResponse = onResponse;
        }

        public AndroidResponse(Action<string> onSuccess, Action<int, string> onFailed = null) : base(AndroidClassName)
        {
            this._onSuccess = onSuccess;
            this._onResponse = onFailed;
        }

        /// <summary>
        /// Reached through the proxy when Java calls OnSuccess; error code 0 marks the result as a
        /// success.
        /// </summary>
        private void OnSuccess(string result)
        {
            Timer.SetCoroutine(this.DelayResponse(0, result));
        }

        private IEnumerator DelayResponse(int error, string result)
        {
            yield return null;
            // With the single-delegate constructor, a success arrives as onResponse(0, result).
            // With onSuccess set, an error such as 3 goes to the optional onFailed delegate as (3,
            // message).
            if (error == 0)
            {
                if (this._onSuccess != null)
                {
                    this._onSuccess.Invoke(result);
                }
                else
                {
                    this._onResponse?.Invoke(0, result);
                }
            }
            else
            {
                Debug.LogError(string.Concat("Android response error: ", result));
                this._onResponse?.Invoke(error, result);
            }
        }

        private void OnFailed(int error, string message)
        {
            Timer.SetCoroutine(this.DelayResponse(error, message));
        }
    }
}
