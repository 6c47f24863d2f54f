/*
 * Exposes the Android native layer to Unity and Lua as static wrappers, each forwarding to a named
 * Java activity or static method through Android. Results come back in two ways. Some calls pass
 * their own AndroidResponse proxy. Others arrive as private string-taking callback methods on this
 * singleton, which parse the message and hand it to delegates kept in static fields. The download
 * and install flow holds one set of those delegates at a time: StartDownloadGame or InstallGame
 * stores them, progress messages call them again and again, and the finish message calls success
 * or failure once and then clears them all.
 */
using System;
using SelmeTix.Unity;
using UnityEngine;
using XLua;

namespace Native
{
    /// <summary>
    /// 本地应用和Unity交互封装
    /// </summary>
    [Hotfix(HotfixFlag.Stateless)]
    [LuaCallCSharp(GenFlag.No)]
    public class NativeApi : MonoSingleton<NativeApi>
    {
        /// <summary>
        /// Holds the caller of the latest WeChatLogin or AlipayLogin, and a new login replaces it.
        /// Each Login*Callback clears it after one call, so a repeated message finds it null.
        /// </summary>
        private static Action<int, string> _loginCallback;

        #region Init

        public static void InitSdk()
        {
            Android.CallActivity("ReadySdk");
        }

        public static void UnityLaunchOver()
        {
            Android.CallActivity("UnityLaunchOver");
        }

        /// <summary>
        /// An unparsable or null channel string leaves channel at 0. This includes the null
        /// returned when the Java call fails.
        /// </summary>
        public static int GetChannel()
        {
            var channelCode = Android.CallActivity<string>("getChannel");
            int.TryParse(channelCode, out var channel);
            return channel;
        }

        public static int GetOpenInstallChannel()
        {
            // Returns 0 when the native class is unavailable or the call throws.
            return Android.CallStatic<int>("GetOpenInstallChannel");
        }

        /// <summary>
        /// 16->anroid11; 17->android12
        /// </summary>
        /// <returns></returns>
        public static int GetSystemVersion()
        {
            return Android.CallActivity<int>("getAndroidVersion");
        }
        #endregion

        #region Auth

        /// <summary>
        /// 支付宝签名
        /// </summary>
        public static string AliSign(string text)
        {
            return Android.CallActivity<string>("SignText", text);
        }

        /// <summary>
        /// 显示应用协议
        /// </summary>
        public static void ShowPrivacy()
        {
            Android.CallActivity("ShowPrivacy");
        }

        #endregion

        #region UserAgree
        /// <summary>
        /// 显示应用协议
        /// </summary>
        public static void ShowUserAgree()
        {
            Android.CallActivity("ShowUserAgree");
        }

        #endregion

        #region Login

        public static bool IsAppInstalled(int type)
        {
           return true;
        }
        /// <summary>
        /// The callback goes only to the response proxy and is not stored in _loginCallback, so the
        /// Login*Callback messages do not reach it.
        /// </summary>
        public static void WeChatAuth(Action<int, string> callback)
        {
            Android.CallActivity("WeChatAuth",
                new AndroidResponse(callback));
        }
        /// <summary>
        /// 微信授权接口
        /// </summary>
        /// <param name="callback"></param>
        public static void WeChatLogin(Action<int, string> callback)
        {
            // The same callback is both stored for the Login*Callback messages and wrapped in the
            // response proxy passed to Java.
            _loginCallback = callback;
            Android.CallActivity("WeChatLogin",
                new AndroidResponse(callback));
        }

        /// <summary>
        /// 支付宝登录
        /// </summary>
        /// <param name="callback"></param>
        public static void AlipayLogin(Action<int, string> callback)
        {
            _loginCallback = callback;
            Android.CallActivity("AlipayLogin",
                new AndroidResponse(callback));
        }

        #region Native

        public static void NativeLogin(Action<int, string> callback)
        {
            
        }
        #endregion

        /// <summary>
        /// Reports result code 0 with the code string; the failure and cancel callbacks below use 2
        /// and 1.
        /// </summary>
        private void LoginSucceedCallback(string code)
        {
            _loginCallback?.Invoke(0, code);
            _loginCallback = null;
        }

        private void LoginFailedCallback(string message)
        {
            _loginCallback?.Invoke(2, message);
            _loginCallback = null;
        }

        private void LoginCancelCallback(string message)
        {
            _loginCallback?.Invoke(1, message);
            _loginCallback = null;
        }

        #endregion

        /// <summary>
        /// 执行退出登录接口
        /// </summary>
        public static void Logout()
        {
            Android.CallActivity("WeChatLogout");
        }

        #region UpdateGame

        //下载游戏
        public static void DownloadGame(params object[] args)
        {
            // Expects the URL at index 0 and the app name at index 1; a non-string in either slot
            // becomes null through the as cast. Fewer than two arguments throws
            // IndexOutOfRangeException here, before any Java call.
            var url = args[0] as string;
            var appName = args[1] as string;
            Android.CallActivity("DownloadGame", url, appName);
        }

        /// <summary>
        /// 打开商店
        /// </summary>
        public static void OpenStore(string url)
        {
            
        }
        /// <summary>
        /// 执行安装
        /// </summary>
        public void Install()
        {
            Android.CallActivity("InstallApk");
        }

        #endregion
        #region share

        public static void OpenShare(string url, int type)
        {
            Android.CallActivity("UnityOpenShare", url, type);
        }

        /// <summary>
        /// 刷新文件夹
        /// </summary>
        /// <param name="path"></param>
        public static void RefreshShareToPicture(string path)
        {
            Android.CallActivity("scanFile", path);
        }

        #endregion share
        #region Ads

        /// <summary>
        /// 切换广告渠道,原则上需要在主页面进行切换，根据具体的需求来，本身是不持久化的
        /// </summary>
        /// <param name="segment"></param>
        public static void SwitchAdSegment(string segment)
        {
            Android.CallActivity("SwitchAdSegment", segment);
        }

        /// <summary>
        /// 播放广告
        /// </summary>
        /// <param name="type"></param>
        public static void ShowAd(int type)
        {
            Android.CallActivity("ShowAd", type);
        }
        public void PreloadAd(int type)
        {
            Android.CallActivity("PreloadAd", type);
        }

        /// <summary>
        /// 传递广告平台
        /// </summary>
        /// <param name="userId"></param>
        public static void SetAdUser(string userId)
        {
            Android.CallActivity("SetAdUser", userId);
        }

        #endregion

        #region Checker

        public static void CheckAlreadyInstallApp(string appString)
        {
            Android.CallActivity("checkAlreadyInstallApp", appString);
        }
        #endregion

        #region NativeCallback

        /// <summary>
        /// Native 回调
        /// </summary>
        /// <param name="msg"></param>
        private void DownloadGameCallback(string msg)
        {
            // An unparsable message keeps -1, so it counts as failure.
            var success = -1;
            if (!int.TryParse(msg, out success)) success = -1;
            // Only a parsed value of exactly 0 counts as success: "0" succeeds, while "1" fails.
            this.OnDownloadGameFinished(success == 0);
        }

        private void DownloadGameProgressValueChangeCallback(string msg)
        {
            int progress;
            // A message that does not parse leaves progress at 0, and that 0 is still passed on.
            int.TryParse(msg, out progress);
            this.OnDownloadGameProgressValueChange(progress);
        }

        private void DownloadGameProgressSpeedChangeCallback(string msg)
        {
            int speed;
            // Same rule here: bad input reports a speed of 0.
            int.TryParse(msg, out speed);
            this.OnDownloadGameProgressSpeedChange(speed);
        }

        private void InstallApkCallback(string msg)
        {
            int succeed = -1;
            // The same applies here: a bad message keeps -1 and is taken as failure.
            if (!int.TryParse(msg, out succeed)) succeed = -1;
            this.OnInstallGameFinished(succeed == 0);
        }

        /// <summary>
        /// 支付宝授权接口
        /// </summary>
        /// <param name="callback"></param>
        public static void AlipayAuth(Action<int, string> callback)
        {
            // As with WeChatAuth, the callback reaches Java only through the proxy.
            Android.CallActivity("AlipayAuth",
                new AndroidResponse(callback));
        }
        #endregion

        protected override void Init()
        {
            // Sends ReadySdk when the singleton runs its Init hook.
            InitSdk();
           
        }
        #region 游戏升级

        /// <summary>
        /// Delegates shared by the download and install flow. Only one operation's set is held, so
        /// starting another before the first finishes replaces its handlers.
        /// </summary>
        private static Action onActionSucceed;
        private static Action onActionFailed;
        private static Action<int> onActionProgressValueChange;
        private static Action<int> onActionProgressSpeedChange;

        /// <summary>
        /// Stores all four handlers, replacing any left over, then starts the download; a null
        /// saveName is passed on as a null app name.
        /// </summary>
        public static void StartDownloadGame(string url,Action succeed=null, Action fail=null,Action<int> progress=null,Action<int> speed=null, string saveName = null)
        {
            onActionSucceed = succeed;
            onActionFailed = fail;
            onActionProgressValueChange = progress;
            onActionProgressSpeedChange = speed;
            DownloadGame(url, saveName);
        }

        public void OnDownloadGameProgressValueChange(int progress)
        {
            OnActionProgressValueChange(progress);
        }
        public void OnDownloadGameProgressSpeedChange(int speed)
        {
            OnActionProgressSpeedChange(speed);
        }
        public void OnDownloadGameFinished(bool succeed)
        {
            OnActionFinished(succeed);
        }

        /// <summary>
        /// Sets only the finish handlers; progress and speed handlers left from an unfinished
        /// download stay in place.
        /// </summary>
        public void InstallGame( Action succeed, Action fail)
        {
            onActionSucceed = succeed;
            onActionFailed = fail;
            Install();
        }

        public void OnInstallGameFinished(bool succeed)
        {
            OnActionFinished(succeed);
        }

        private void OnActionProgressValueChange(int progress)
        {
            if (onActionProgressValueChange != null)
            {
                onActionProgressValueChange(progress);
            }
        }
        private void OnActionProgressSpeedChange(int speed)
        {
            if (onActionProgressSpeedChange != null)
            {
                onActionProgressSpeedChange(speed);
            }
        }
        private void OnActionFinished(bool succeed)
        {
            if (succeed)
            {
                if (onActionSucceed != null)
                {
                    onActionSucceed();
                }
            }
            else
            {
                if (onActionFailed != null)
                {
                    onActionFailed();
                }
            }
            // Clears all four handlers after either outcome. A second finish message then does
            // nothing, and progress messages are ignored until a new start.
            onActionSucceed = null;
            onActionFailed = null;
            onActionProgressValueChange = null;
            onActionProgressSpeedChange = null;
        }
        #endregion

        #region 视频广告

        /// <summary>
        /// Arguments are the ad kind (1 reward video, 2 full-screen video, 3 interstitial, 4
        /// splash, as passed by the four handlers below), then the error code and the message.
        /// </summary>
        public static event Action<int, int, string> OnVideoResponse;

        /// <summary>
        /// 激励广告
        /// </summary>
        /// <param name="args"></param>
        private void OnRewardVideoResp(string args)
        {
            if (string.IsNullOrEmpty(args)) return;
            // Only the first character is the error code, and the rest is the message. "0done"
            // gives code 0 and "done", "12" gives code 1 and "2", and a leading "-" or letter
            // fails the parse and drops the response.
            if (!int.TryParse(args.Substring(0, 1), out var errCode)) return;
            var msg = args.Substring(1);
            OnVideoResponse?.Invoke(1, errCode, msg);
        }

        /// <summary>
        /// 全屏视频
        /// </summary>
        /// <param name="args"></param>
        private void OnFullVideoResp(string args)
        {
            if (string.IsNullOrEmpty(args)) return;
            // Same one-digit prefix parsing as the reward handler; the kind passed is 2.
            if (!int.TryParse(args.Substring(0, 1), out var errCode)) return;
            var msg = args.Substring(1);
            OnVideoResponse?.Invoke(2, errCode, msg);
        }

        /// <summary>
        /// 插屏广告
        /// </summary>
        /// <param name="args"></param>
        private void OnInterstitialVideoResp(string args)
        {
            if (string.IsNullOrEmpty(args)) return;
            // Same prefix parsing; the kind passed is 3.
            if (!int.TryParse(args.Substring(0, 1), out var errCode)) return;
            var msg = args.Substring(1);
            OnVideoResponse?.Invoke(3, errCode, msg);
        }

        /// <summary>
        /// 开屏广告
        /// </summary>
        /// <param name="args"></param>
        private void OnSplashVideoResp(string args)
        {
            if (string.IsNullOrEmpty(args)) return;
            // Same prefix parsing; the kind passed is 4.
            if (!int.TryParse(args.Substring(0, 1), out var errCode)) return;
            var msg = args.Substring(1);
            OnVideoResponse?.Invoke(4, errCode, msg);
        }
        #endregion
        /// <summary>
        /// Reads the application identifier from Unity on each access, not from the native layer.
        /// </summary>
        public static string PackageName => Application.identifier;
    }
}
