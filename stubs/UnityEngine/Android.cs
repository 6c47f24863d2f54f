// Stand-in for the Unity engine's Android bridge (AndroidJavaObject, AndroidJavaClass, AndroidJavaProxy)
// and for the device behind it (this machine has no Unity and no Android device). There is no Java:
// `com.unity3d.player.UnityPlayer`'s static `currentActivity` is a plain stand-in activity, and every
// other Java class (the game's own) is a stand-in class. AndroidStandIn is the stand-in's own entry, not
// a Unity type.
//
// The stand-in activity and classes record each call (AndroidStandIn.Calls: target, method, arguments;
// the target is "currentActivity" for the activity, the class name for a static call), answer the
// getters with fixed plain values and answer the rest through the game's own callback routes: the
// UnityResponse proxy passed to a sign-in call (its OnSuccess(String)/OnFailed(int, String) methods,
// called by name through reflection as Java calls them) and UnitySendMessage to the GameObject named
// "NativeApi" (GameObject.Find, then SendMessage with the string). As on a device, every answer reaches
// the game on the main thread at the next EngineLoop.Frame (a later one for a download), never inside
// the call. The answers:
// - getChannel: AndroidStandIn.Channel ("1"); getAndroidVersion: 17; the static GetOpenInstallChannel: 0.
//   SignText: null (no signature).
// - WeChatLogin, WeChatAuth, AlipayLogin, AlipayAuth: sign-in is not rebuilt, so the login is refused:
//   OnFailed(2, "sign-in is not available on the stand-in device") on the proxy passed.
// - DownloadGame(url, appName): no network; over the next four frames one
//   DownloadGameProgressValueChangeCallback ("25", "50", "75", "100") and one
//   DownloadGameProgressSpeedChangeCallback ("1024") a frame, then DownloadGameCallback "0" (done) at the
//   fifth.
// - InstallApk: InstallApkCallback "0" (installed).
// - ShowAd(type): ads are not rebuilt, so the ad is reported as not shown: for type 1, 2, 3, 4 (reward,
//   full-screen, interstitial, splash, as the game numbers its kinds) OnRewardVideoResp, OnFullVideoResp,
//   OnInterstitialVideoResp, OnSplashVideoResp with "1ad not shown on the stand-in device" (code 1); no
//   answer to another type.
// - Any other method (ReadySdk, ShowPrivacy, UnityOpenShare, scanFile, checkAlreadyInstallApp...) is
//   only recorded and returns the default.
// Only a test's own call makes the device answer otherwise: AndroidStandIn.UnitySendMessage and
// AndroidStandIn.InvokeProxy queue an answer of the test's choosing, delivered the same way.
//
// The stand-in keeps its state (record, queued answers, the Channel a test set) on an object
// "AndroidStandIn (device)" that it makes when first used (an ordinary scene
// object, kept across scene loads), pumping the answers in its Update; EngineLoop.Reset destroys it, and
// with it that state, as a new run of the player starts afresh.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        internal readonly string m_ClassName;

        internal AndroidJavaObject(string className)
        {
            m_ClassName = className;
        }

        /// <summary>The stand-in's name for the target in the record.</summary>
        internal virtual string Target => "currentActivity";

        public void Call(string methodName, params object[] args) => AndroidStandIn.Receive(this, methodName, args, false);

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            return AndroidStandIn.Convert<ReturnType>(AndroidStandIn.Receive(this, methodName, args, false));
        }

        public void CallStatic(string methodName, params object[] args) => AndroidStandIn.Receive(this, methodName, args, true);

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            return AndroidStandIn.Convert<ReturnType>(AndroidStandIn.Receive(this, methodName, args, true));
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            if (m_ClassName == AndroidStandIn.UnityPlayerClass && fieldName == "currentActivity")
            {
                return AndroidStandIn.Convert<FieldType>(AndroidStandIn.Activity);
            }

            throw new Exception($"java.lang.NoSuchFieldError: no static field \"{fieldName}\" in class {m_ClassName} on the stand-in device");
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }

        internal override string Target => m_ClassName;
    }

    public class AndroidJavaProxy
    {
        internal readonly string m_JavaInterface;

        public AndroidJavaProxy(string javaInterface)
        {
            m_JavaInterface = javaInterface;
        }

        /// <summary>Java's call of an interface method: the C# method of that name (any access), by reflection.</summary>
        internal void JavaInvoke(string methodName, object[] args)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = GetType(); t != null && t != typeof(AndroidJavaProxy); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(flags))
                {
                    if (m.Name != methodName || m.GetParameters().Length != args.Length) continue;
                    try
                    {
                        m.Invoke(this, args);
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException ?? e);
                    }

                    return;
                }
            }

            Debug.LogException(new Exception($"No such proxy method: {GetType()}.{methodName} ({m_JavaInterface})"));
        }
    }

    /// <summary>The stand-in device: its record, its answers and a test's own calls (see the file's top).</summary>
    public static class AndroidStandIn
    {
        /// <summary>One call a Java object or class received.</summary>
        public sealed class JavaCall
        {
            internal JavaCall(string target, string method, object[] args)
            {
                Target = target;
                Method = method;
                Args = args;
            }

            /// <summary>"currentActivity", or the class name of a static call.</summary>
            public string Target { get; }

            public string Method { get; }

            public object[] Args { get; }

            public override string ToString() => $"{Target}.{Method}({string.Join(", ", Args)})";
        }

        internal const string UnityPlayerClass = "com.unity3d.player.UnityPlayer";
        private const string Receiver = "NativeApi";
        private const string UnityResponse = "com.unity3d.player.UnityResponse";

        internal static readonly AndroidJavaObject Activity = new AndroidJavaObject("com.unity3d.player.UnityPlayerActivity");

        private static Device s_Device;

        /// <summary>Every call received since the stand-in was first used in this run, oldest first.</summary>
        public static IReadOnlyList<JavaCall> Calls => Live().m_Calls;

        /// <summary>What the activity's getChannel answers; "1" unless a test sets it.</summary>
        public static string Channel
        {
            get => Live().m_Channel;
            set => Live().m_Channel = value;
        }

        /// <summary>Java's UnityPlayer.UnitySendMessage: the message reaches the object at the next frame.</summary>
        public static void UnitySendMessage(string gameObjectName, string methodName, string message)
        {
            Live().Queue(1, () => Deliver(gameObjectName, methodName, message));
        }

        /// <summary>Java calling a method of a proxy it was given: the call reaches it at the next frame.</summary>
        public static void InvokeProxy(AndroidJavaProxy proxy, string methodName, params object[] args)
        {
            Live().Queue(1, () => proxy.JavaInvoke(methodName, args));
        }

        internal static T Convert<T>(object answer) => answer == null ? default : (T)answer;

        internal static object Receive(AndroidJavaObject target, string method, object[] args, bool isStatic)
        {
            var device = Live();
            var copy = args == null ? new object[0] : (object[])args.Clone();
            var targetName = isStatic ? target.m_ClassName : target.Target;
            device.m_Calls.Add(new JavaCall(targetName, method, copy));
            if (isStatic) return method == "GetOpenInstallChannel" ? device.m_OpenInstallChannel : (object)null;
            if (target != Activity) return null;

            switch (method)
            {
                case "getChannel":
                    return device.m_Channel;
                case "getAndroidVersion":
                    return device.m_AndroidVersion;
                case "WeChatLogin":
                case "WeChatAuth":
                case "AlipayLogin":
                case "AlipayAuth":
                    foreach (var arg in copy)
                    {
                        if (arg is AndroidJavaProxy proxy && proxy.m_JavaInterface == UnityResponse)
                        {
                            InvokeProxy(proxy, "OnFailed", 2, "sign-in is not available on the stand-in device");
                        }
                    }

                    break;
                case "DownloadGame":
                    for (var i = 1; i <= 4; i++)
                    {
                        var progress = (i * 25).ToString();
                        device.Queue(i, () => Deliver(Receiver, "DownloadGameProgressValueChangeCallback", progress));
                        device.Queue(i, () => Deliver(Receiver, "DownloadGameProgressSpeedChangeCallback", "1024"));
                    }

                    device.Queue(5, () => Deliver(Receiver, "DownloadGameCallback", "0"));
                    break;
                case "InstallApk":
                    UnitySendMessage(Receiver, "InstallApkCallback", "0");
                    break;
                case "ShowAd":
                    var responses = new[] { "OnRewardVideoResp", "OnFullVideoResp", "OnInterstitialVideoResp", "OnSplashVideoResp" };
                    if (copy.Length > 0 && copy[0] is int type && type >= 1 && type <= 4)
                    {
                        UnitySendMessage(Receiver, responses[type - 1], "1ad not shown on the stand-in device");
                    }

                    break;
            }

            return null;
        }

        private static void Deliver(string gameObjectName, string methodName, string message)
        {
            var target = GameObject.Find(gameObjectName);
            if (target == null)
            {
                Debug.LogError($"SendMessage: object {gameObjectName} not found!");
                return;
            }

            target.SendMessage(methodName, message ?? string.Empty);
        }

        private static Device Live()
        {
            if (s_Device == null)
            {
                var go = new GameObject("AndroidStandIn (device)");
                Object.DontDestroyOnLoad(go);
                s_Device = go.AddComponent<Device>();
            }

            return s_Device;
        }

        /// <summary>The object holding the device's state and pumping its answers.</summary>
        internal sealed class Device : MonoBehaviour
        {
            internal readonly List<JavaCall> m_Calls = new List<JavaCall>();
            private readonly List<KeyValuePair<int, Action>> m_Pending = new List<KeyValuePair<int, Action>>();
            internal string m_Channel = "1";
            internal int m_AndroidVersion = 17;
            internal int m_OpenInstallChannel = 0;

            /// <summary>Queues an answer for the frame that many frames after this one.</summary>
            internal void Queue(int frames, Action answer)
            {
                m_Pending.Add(new KeyValuePair<int, Action>(Time.frameCount + frames, answer));
            }

            private void Update()
            {
                var due = m_Pending.FindAll(p => p.Key <= Time.frameCount);
                m_Pending.RemoveAll(p => p.Key <= Time.frameCount);
                foreach (var answer in due)
                {
                    answer.Value();
                }
            }
        }
    }
}
