/*
 * Gives Unity code one entry point for calling Java on Android: methods on the current Unity
 * activity, and static methods on a native API class. The static constructor looks up both once;
 * if that throws, the stack trace is logged and the fields stay null. Each wrapper catches and
 * logs exceptions, so a failed Java call never reaches the caller. The void calls then do nothing,
 * and the generic ones return default(T).
 */
using System;
using UnityEngine;

namespace Native
{
    /// <summary>
    /// Android原生代码访问接口
    /// </summary>
    public static class Android
    {
        /// <summary>
        /// Activity
        /// </summary>
        private static readonly AndroidJavaObject Activity;

        /// <summary>
        /// unity平台调用本地方法的主入口
        /// </summary>
        private static readonly AndroidJavaClass NativeApi;

        /// <summary>
        /// 静态构造函数
        /// </summary>
        static Android()
        {
            // Runs once, on first use of the class. If a lookup throws, the later assignments are
            // skipped, so NativeApi can stay null even when Activity was set.
            try
            {
                var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                Activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                NativeApi = new AndroidJavaClass("com.dortebex.bigsword.NativeApi");
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.StackTrace);
            }
        }

        /// <summary>
        /// 本地Activity方法调用
        /// </summary>
        /// <param name="method">方法</param>
        /// <param name="args">调用参数</param>
        public static void CallActivity(string method, params object[] args)
        {
            try
            {
                Activity?.Call(method, args);
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.StackTrace);
            }
        }

        /// <summary>
        /// 本地Activity方法调用
        /// </summary>
        /// <param name="method">方法</param>
        /// <param name="args">调用参数</param>
        public static T CallActivity<T>(string method, params object[] args)
        {
            // A null Activity returns default(T) without making the call, for example 0 for int or
            // null for string.
            if (Activity == null)
            {
                return default;
            }

            try
            {
                return Activity.Call<T>(method, args);
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.StackTrace);
                return default;
            }
        }

        /// <summary>
        /// 本地静态方法调用
        /// </summary>
        /// <param name="method">方法</param>
        /// <param name="args">调用参数</param>
        public static void CallStatic(string method, params object[] args)
        {
            try
            {
                // The null-conditional call turns a missing class into a silent no-op; only
                // exceptions thrown by the Java call itself reach the catch.
                NativeApi?.CallStatic(method, args);
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.StackTrace);
            }
        }

        /// <summary>
        /// 本地静态方法调用
        /// </summary>
        /// <param name="method">方法</param>
        /// <param name="args">调用参数</param>
        public static T CallStatic<T>(string method, params object[] args)
        {
            if (NativeApi == null)
            {
                return default;
            }

            try
            {
                return NativeApi.CallStatic<T>(method, args);
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.StackTrace);
                return default;
            }
        }
    }
}
