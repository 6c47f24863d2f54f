/*
 * Drives the NativeApi bridge end to end on AndroidStandIn. C# or Lua code calls NativeApi, which
 * records a method call on "currentActivity". Answers come back as UnitySendMessage messages to
 * the "NativeApi" object and are delivered on a later engine frame. Each test asserts the exact
 * recorded calls, or the callbacks and events raised after EngineLoop advances time. The boot test
 * needs GameLaunch to create the bridge, while the other tests create it by touching
 * NativeApi.Instance, which is why ReadySdk heads every recorded list.
 */
using System.Collections.Generic;
using System.Linq;
using Native;
using UnityEngine;
using XLua;
using Xunit;

namespace ImmortalSword.Tests
{
    /// <summary>The Android bridge on the device stand-in (see stubs/UnityEngine/Android.cs).</summary>
    public class NativeTests : SceneTest
    {
        /// <summary>
        /// Every Lua snippet runs in the one environment held by the XLuaManager singleton, so
        /// globals such as DownloadLog written by one DoString call can be read back by the next.
        /// </summary>
        private static LuaEnv Env => MonoSingleton<XLuaManager>.Instance.GetLuaEnv();

        /// <summary>
        /// Keeps only the calls made on "currentActivity" and formats each one as
        /// "target.Method(args)", so the asserts compare both the exact order and the arguments of
        /// the activity calls.
        /// </summary>
        private static string[] ActivityCalls() =>
            AndroidStandIn.Calls.Where(c => c.Target == "currentActivity").Select(c => c.ToString()).ToArray();

        [Fact]
        public void TheBootBringsUpTheBridgeThatAnswersLuaAcrossScenes()
        {
            // One frame after GameLaunch starts, the activity has seen ReadySdk and then
            // UnityLaunchOver, in that order.
            new GameObject("GameLaunch").AddComponent<GameLaunch>();
            EngineLoop.Frame();
            Assert.Equal(new[] { "currentActivity.ReadySdk()", "currentActivity.UnityLaunchOver()" }, ActivityCalls());
            // Finding NativeApi after the scene change shows that the bridge object survives scene
            // loads.
            EngineLoop.LoadScene("Next", () => { });
            Assert.NotNull(GameObject.Find("NativeApi"));
            // The failure callback is passed as nil, and progress still arrives as 25, 50, 75 and
            // 100 before the completion callback runs.
            Env.DoString(@"
                DownloadLog = {}
                CS.Native.NativeApi.StartDownloadGame('https://example.com/game.apk', function() DownloadLog[#DownloadLog + 1] = 'done' end,
                    nil, function(p) DownloadLog[#DownloadLog + 1] = p end)");
            EngineLoop.Run(0.2f);
            Assert.Equal("25 50 75 100 done", Env.DoString("return table.concat(DownloadLog, ' ')")[0]);
        }

        [Fact]
        public void EachCallReachesTheActivityWithItsArguments()
        {
            // Reading Instance creates the bridge object, and that is what records the leading
            // ReadySdk call in the list below.
            Assert.Equal("NativeApi", NativeApi.Instance.name);
            // Logout, OpenShare and RefreshShareToPicture reach the activity under other method
            // names. PreloadAd is an instance method, so it is called with a colon on Instance.
            Env.DoString(@"
                local api = CS.Native.NativeApi
                api.UnityLaunchOver()
                api.ShowPrivacy()
                api.ShowUserAgree()
                api.Logout()
                api.OpenShare('https://example.com/share', 2)
                api.RefreshShareToPicture('/sdcard/DCIM/shot.png')
                api.SwitchAdSegment('home')
                api.SetAdUser('user7')
                api.ShowAd(1)
                api.Instance:PreloadAd(3)");
            Assert.Equal(new[]
            {
                "currentActivity.ReadySdk()",
                "currentActivity.UnityLaunchOver()",
                "currentActivity.ShowPrivacy()",
                "currentActivity.ShowUserAgree()",
                "currentActivity.WeChatLogout()",
                "currentActivity.UnityOpenShare(https://example.com/share, 2)",
                "currentActivity.scanFile(/sdcard/DCIM/shot.png)",
                "currentActivity.SwitchAdSegment(home)",
                "currentActivity.SetAdUser(user7)",
                "currentActivity.ShowAd(1)",
                "currentActivity.PreloadAd(3)",
            }, ActivityCalls());
        }

        [Fact]
        public void GetChannelParsesTheChannelAndGivesZeroOnABadOne()
        {
            // Through Lua the integer comes back boxed as a long, hence 1L, while the direct C#
            // calls below return an int.
            Assert.Equal(1L, Env.DoString("return CS.Native.NativeApi.GetChannel()")[0]);
            AndroidStandIn.Channel = "12";
            Assert.Equal(12, NativeApi.GetChannel());
            // A channel string that does not parse as a number gives 0 rather than throwing.
            AndroidStandIn.Channel = "official";
            Assert.Equal(0, NativeApi.GetChannel());
            Assert.Equal(17, NativeApi.GetSystemVersion());
            Assert.Equal(0, NativeApi.GetOpenInstallChannel());
            // Checking the last recorded call shows that GetOpenInstallChannel asked the activity
            // instead of answering locally.
            Assert.Equal("GetOpenInstallChannel", AndroidStandIn.Calls.Last().Method);
        }

        [Fact]
        public void WeChatLoginAnswersFailedThroughTheCallback()
        {
            Env.DoString(@"
                LoginResult = nil
                CS.Native.NativeApi.WeChatLogin(function(code, msg) LoginResult = code .. ':' .. msg end)");
            // The request is sent at once, but the callback has not run yet, because the answer
            // only arrives once frames advance.
            Assert.Equal("WeChatLogin", AndroidStandIn.Calls.Last().Method);
            Assert.Null(Env.DoString("return LoginResult")[0]);
            // Console output is captured while frames run because the failing answer is also
            // logged as an error. Code 2 and the message reach the Lua callback joined by a colon.
            var output = XLuaTests.CaptureConsole(() => EngineLoop.Run(0.1f));
            Assert.Equal("2:sign-in is not available on the stand-in device", Env.DoString("return LoginResult")[0]);
            Assert.Contains("Android response error: sign-in is not available", output);
        }

        [Fact]
        public void StartDownloadGameReportsProgressSpeedAndTheResult()
        {
            // Instance is touched first so that the bridge object exists to receive the download
            // messages.
            _ = NativeApi.Instance;
            Env.DoString(@"
                DownloadLog = {}
                local function log(text) DownloadLog[#DownloadLog + 1] = text end
                CS.Native.NativeApi.StartDownloadGame('https://example.com/game.apk',
                    function() log('done') end, function() log('failed') end,
                    function(p) log('progress ' .. p) end, function(s) log('speed ' .. s) end, 'game.apk')");
            // When a file name is given, DownloadGame receives both the URL and that name.
            Assert.Equal("currentActivity.DownloadGame(https://example.com/game.apk, game.apk)", ActivityCalls().Last());
            // A single frame delivers one progress step and its speed, and the remaining steps and
            // the completion follow within 0.2 seconds.
            EngineLoop.Frame();
            Assert.Equal("progress 25;speed 1024", Env.DoString("return table.concat(DownloadLog, ';')")[0]);
            EngineLoop.Run(0.2f);
            Assert.Equal("progress 25;speed 1024;progress 50;speed 1024;progress 75;speed 1024;progress 100;speed 1024;done",
                Env.DoString("return table.concat(DownloadLog, ';')")[0]);

            // A garbled result message is a failed download.
            var results = new List<string>();
            NativeApi.StartDownloadGame("https://example.com/game.apk", () => results.Add("done"), () => results.Add("failed"));
            // The message is sent straight to DownloadGameCallback. After 0.2 seconds the list
            // holds only "failed", so no "done" follows it.
            AndroidStandIn.UnitySendMessage("NativeApi", "DownloadGameCallback", "garbled");
            EngineLoop.Run(0.2f);
            Assert.Equal(new[] { "failed" }, results);
        }

        [Fact]
        public void InstallGameAnswersInstalledAndAnUnreadableResultFails()
        {
            var results = new List<string>();
            // One frame after InstallApk is requested, the success callback runs and adds the
            // first "installed".
            NativeApi.Instance.InstallGame(() => results.Add("installed"), () => results.Add("failed"));
            Assert.Equal("currentActivity.InstallApk()", ActivityCalls().Last());
            EngineLoop.Frame();

            // A garbled answer, sent before the stand-in's own, is a failed install.
            AndroidStandIn.UnitySendMessage("NativeApi", "InstallApkCallback", "?");
            // The callbacks registered here are the ones the queued "?" meets on the next frame,
            // so the list ends with "failed" and holds no second "installed".
            NativeApi.Instance.InstallGame(() => results.Add("installed"), () => results.Add("failed"));
            EngineLoop.Frame();
            Assert.Equal(new[] { "installed", "failed" }, results);
        }

        [Fact]
        public void InstalledAppCheckReachesTheActivity()
        {
            // CheckAlreadyInstallApp only records a call on the activity, and IsAppInstalled(1)
            // returns true to Lua as a boolean.
            var results = Env.DoString(@"
                local api = CS.Native.NativeApi
                api.CheckAlreadyInstallApp('com.tencent.mm')
                return api.IsAppInstalled(1)");
            Assert.Equal(true, results[0]);
            Assert.Equal("currentActivity.checkAlreadyInstallApp(com.tencent.mm)", ActivityCalls().Last());
        }

        [Fact]
        public void OnVideoResponseIsRaisedWithKindCodeAndMessage()
        {
            var responses = new List<string>();
            void OnResponse(int kind, int code, string msg) => responses.Add($"{kind},{code},{msg}");
            // OnVideoResponse is static, so the handler is removed in the finally block to keep it
            // from firing in later tests.
            NativeApi.OnVideoResponse += OnResponse;
            try
            {
                _ = NativeApi.Instance;
                for (var type = 1; type <= 4; type++)
                {
                    // Each ShowAd queues a response whose kind is that ad type and whose code is
                    // 1.
                    NativeApi.ShowAd(type);
                }

                // In this message the first character is the code and the rest is the message, and
                // this entry point reports kind 1. No handler runs until the next frame, which
                // delivers all five responses in the order they were sent.
                AndroidStandIn.UnitySendMessage("NativeApi", "OnRewardVideoResp", "0rewarded");
                Assert.Empty(responses);
                EngineLoop.Frame();
                Assert.Equal(new[]
                {
                    "1,1,ad not shown on the stand-in device",
                    "2,1,ad not shown on the stand-in device",
                    "3,1,ad not shown on the stand-in device",
                    "4,1,ad not shown on the stand-in device",
                    "1,0,rewarded",
                }, responses);
            }
            finally
            {
                NativeApi.OnVideoResponse -= OnResponse;
            }
        }
    }
}
