/*
 * Drives the C# helpers exposed to Lua through the shared XLua environment: each test runs a Lua
 * chunk with DoString, then checks the returned values, or steps the scene with EngineLoop and
 * inspects the GameObjects, files or requests it made. ReadPng is a small PNG decoder, so captured
 * and encoded textures can be checked by size and, for the QR code, decoded back with ZXing. The
 * viewer tests share StartViewer, which loads the Viewer scene and leaves the Lua globals Holder
 * and Viewer for the chunks that follow. Any test that changes static state, such as the culture
 * or LuaMacro.ServerUrl, puts it back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Host;
using ImmortalSword.Common;
using UnityEngine;
using XLua;
using Xunit;
using ZXing;

namespace ImmortalSword.Tests
{
    /// <summary>The Lua UI's utilities (LuaUtils, UITweenEffect, RenderImage, ScrollNumber, BattleTool), called from Lua.</summary>
    public class LuaUiTests : SceneTest
    {
        /// <summary>
        /// A 60 Hz step, so each EngineLoop.Run below advances in whole frames, for example 0.1 s
        /// is 6 frames.
        /// </summary>
        private const float FrameTime = 1f / 60f;

        /// <summary>
        /// One environment for the whole run, so globals set by one chunk (Called, Viewer, Holder)
        /// are still there for the next.
        /// </summary>
        private static LuaEnv Lua => MonoSingleton<XLuaManager>.Instance.GetLuaEnv();

        static LuaUiTests()
        {
            // Unity has every script assembly loaded before Lua looks a type up (CS.FairyGUI...).
            _ = typeof(FairyGUI.GRoot).Assembly;
        }

        /// <summary>A PNG file's size and RGBA pixels (top row first); it fails on a broken signature, chunk CRC or stream.</summary>
        private static (int Width, int Height, byte[] Rgba) ReadPng(byte[] png)
        {
            // Every PNG starts with this fixed 8-byte signature.
            Assert.Equal(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, png.Take(8).ToArray());
            // Reads a big-endian 32-bit integer, the byte order PNG uses for lengths, sizes and
            // CRCs.
            int Int(int at) => png[at] << 24 | png[at + 1] << 16 | png[at + 2] << 8 | png[at + 3];
            int width = 0, height = 0;
            var idat = new MemoryStream();
            // Each chunk is a 4-byte length, a 4-byte type, the data and a 4-byte CRC, hence the
            // step of 12 + length at the end of the loop.
            for (var at = 8; at < png.Length;)
            {
                var length = Int(at);
                var type = Encoding.ASCII.GetString(png, at + 4, 4);
                // A bitwise CRC-32 with the reflected polynomial 0xEDB88320, started at all ones
                // and complemented before the compare, taken over the type and data but not the
                // length.
                var crc = 0xFFFFFFFFu;
                for (var i = at + 4; i < at + 8 + length; i++)
                {
                    crc ^= png[i];
                    for (var k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
                }

                Assert.Equal(~crc, (uint)Int(at + 8 + length));
                // IHDR holds the width at +8 and the height at +12, followed by the bit depth and
                // colour type bytes.
                if (type == "IHDR")
                {
                    width = Int(at + 8);
                    height = Int(at + 12);
                    Assert.Equal(new byte[] { 8, 6 }, png.Skip(at + 16).Take(2).ToArray()); // 8-bit RGBA
                }
                else if (type == "IDAT")
                {
                    // The zlib stream can be split over several IDAT chunks, so their data is
                    // joined in order before inflating.
                    idat.Write(png, at + 8, length);
                }

                at += 12 + length;
            }

            idat.Position = 0;
            var raw = new MemoryStream();
            new ZLibStream(idat, CompressionMode.Decompress).CopyTo(raw);
            var data = raw.ToArray();
            var stride = width * 4;
            // Each row is one filter byte followed by its pixels; a 240-pixel-wide image has a
            // stride of 960, so 961 × 240 = 230640 bytes.
            Assert.Equal((stride + 1) * height, data.Length);
            var rgba = new byte[stride * height];
            for (var y = 0; y < height; y++)
            {
                // Rows are undone top to bottom and bytes left to right, because every filter adds
                // bytes that have already been rebuilt.
                var filter = data[y * (stride + 1)];
                for (var x = 0; x < stride; x++)
                {
                    // a is the same channel one pixel to the left, b is the byte above and c is
                    // the one above-left; any of them outside the image counts as 0.
                    int a = x >= 4 ? rgba[y * stride + x - 4] : 0, b = y > 0 ? rgba[(y - 1) * stride + x] : 0;
                    int c = x >= 4 && y > 0 ? rgba[(y - 1) * stride + x - 4] : 0, p = a + b - c;
                    // Paeth takes whichever of a, b or c is nearest to a + b - c, with ties going
                    // to a, then b. For a=10, b=20, c=15, p is 15, so c wins with distance 0.
                    var paeth = Math.Abs(p - a) <= Math.Abs(p - b) && Math.Abs(p - a) <= Math.Abs(p - c) ? a : Math.Abs(p - b) <= Math.Abs(p - c) ? b : c;
                    // Filter types 0 to 3 are None, Sub, Up and Average; any other value is
                    // treated as Paeth.
                    var add = filter switch { 0 => 0, 1 => a, 2 => b, 3 => (a + b) / 2, _ => paeth };
                    // The byte cast keeps the sum modulo 256, as the format requires.
                    rgba[y * stride + x] = (byte)(data[y * (stride + 1) + 1 + x] + add);
                }
            }

            return (width, height, rgba);
        }

        [Fact]
        public void Md5OfAKnownText()
        {
            // Both values of the Lua return come back in order in the object array.
            var results = Lua.DoString(@"
                local utils = CS.ImmortalSword.LuaApi.LuaUtils
                return utils.Md5Encrypt16('hello'), utils.Md5Encrypt16('你好')");
            // The second input is non-ASCII, so its digest also depends on how the text is turned
            // into bytes.
            Assert.Equal("5d41402abc4b2a76b9719d911017c592", results[0]);
            Assert.Equal("7eca689f0d3389d9dea66ae112e5cfd7", results[1]);
        }

        [Fact]
        public void QrSpriteOfTheAskedSizeDecodesBackToTheUrl()
        {
            const string url = "http://localhost/invite?code=A7";
            // The URL is spliced into a single-quoted Lua string, so it cannot contain a quote.
            var sprite = (Sprite)Lua.DoString($"return CS.ImmortalSword.LuaApi.LuaUtils.CreatQRCode('{url}', 240, 240)")[0];
            Assert.Equal(new Rect(0, 0, 240, 240), sprite.rect);
            // ReadPng returns the rows top first as RGBA, the layout the ZXing RGBA32 source
            // expects.
            var (width, height, rgba) = ReadPng(sprite.texture.EncodeToPNG());
            Assert.Equal((240, 240), (width, height));
            var decoded = new BarcodeReaderGeneric().Decode(new RGBLuminanceSource(rgba, width, height, RGBLuminanceSource.BitmapFormat.RGBA32));
            // The ?. makes a failed decode fail the equality check rather than throw.
            Assert.Equal(url, decoded?.Text);
        }

        [Fact]
        public void ShareImageIsAPngOfTheComponentsSizeAndTheGalleryIsTold()
        {
            var path = Path.Combine(Application.persistentDataPath, "Share.png");
            // The old file is removed first, so the file found later can only come from this call.
            if (File.Exists(path)) File.Delete(path);
            Lua.DoString(@"
                local comp = CS.FairyGUI.GComponent()
                comp.width = 320
                comp.height = 180
                CS.ImmortalSword.LuaApi.LuaUtils.SaveShareImage(comp)");
            Assert.False(File.Exists(path)); // the capture waits a frame for the painting
            EngineLoop.Run(0.1f);
            var (width, height, _) = ReadPng(File.ReadAllBytes(path));
            Assert.Equal((320, 180), (width, height));
            // The saved path must also have been handed to the Android activity's scanFile, taken
            // from the calls recorded by AndroidStandIn.
            Assert.Contains($"currentActivity.scanFile({path})", AndroidStandIn.Calls.Select(c => c.ToString()));
        }

        [Fact]
        public async Task LaunchEventReachesTheServerWithItsEventId()
        {
            // Binding to port 0 lets the OS pick a free port, which is read and released so
            // HttpListener can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // The server URL is static, so it is restored in finally.
            var oldUrl = LuaMacro.ServerUrl;
            LuaMacro.ServerUrl = $"http://127.0.0.1:{port}/stat";
            try
            {
                // The wait starts before the Lua call, and WaitAsync caps it at 10 seconds, so a
                // request that never arrives ends in a TimeoutException and not a hang.
                var received = listener.GetContextAsync();
                Lua.DoString("CS.ImmortalSword.LuaApi.LuaUtils.SendLaunchEvent(7)");
                var context = await received.WaitAsync(TimeSpan.FromSeconds(10));
                Assert.Equal("/stat", context.Request.Url.AbsolutePath);
                // The body goes as JSON in the param query value, and EventID carries the 7 passed
                // from Lua.
                Assert.Equal("{\"MsgID\":11,\"UserID\":0,\"TokenID\":0,\"EventID\":7}", context.Request.QueryString["param"]);
                // Closing the response lets the client's request finish.
                context.Response.Close();
            }
            finally
            {
                LuaMacro.ServerUrl = oldUrl;
            }
        }

        [Theory]
        [InlineData("11010519491231002X", true)] // 18 characters, check character X
        [InlineData("110105491231002", true)] // the old 15 digits
        [InlineData("11010519491231002A", false)] // the check character is a digit or X
        [InlineData("1101051949123100", false)] // 16 digits
        [InlineData("110105194913310021", false)] // month 13
        [InlineData("", false)]
        public void IdentityNumberCheck(string number, bool valid)
        {
            // A Lua boolean comes back boxed as bool, so it compares with valid directly.
            Assert.Equal(valid, Lua.DoString($"return CS.ImmortalSword.LuaApi.LuaUtils.VerifyIdentifyNumber('{number}')")[0]);
        }

        [Theory]
        [InlineData("张三", true)]
        [InlineData("张", false)] // at least two characters
        [InlineData("张三三三三三三三三三三三三三三三", false)] // at most fifteen
        [InlineData("Zhang San", false)]
        [InlineData("", false)]
        public void NameCheck(string name, bool valid)
        {
            Assert.Equal(valid, Lua.DoString($"return CS.ImmortalSword.LuaApi.LuaUtils.VerifyNameString('{name}')")[0]);
        }

        [Fact]
        public void UiTweenFliesAlongItsCurveAndLandsOnItsEndPoint()
        {
            BattleScene.ApplyProjectSettings();
            EngineLoop.LoadScene("Viewer", ViewerScene.Build);
            // The prefab's particle system lasts 1 s.
            var prefab = EngineLoop.NewAsset("fx_coin");
            var main = prefab.AddComponent<ParticleSystem>().main;
            main.duration = 1f;
            Lua.DoString(@"
                function EmitCoin(prefab)
                    UiCoin = CS.ImmortalSword.LuaApi.UITweenEffect(2) -- TweenCurve.EaseOut
                    UiCoin:Emit(prefab, 0, 0, 810, 1440, 0.5)
                end");
            // The Lua function is called through a C# delegate, so the prefab reaches it as a
            // GameObject.
            Lua.Global.Get<Action<GameObject>>("EmitCoin")(prefab);

            // 0.02 world units a pixel from the screen's centre: (0, 0) is (-10.8, -19.2), (810, 1440) is (5.4, 9.6).
            var coin = GameObject.Find("fx_coin(Clone)").transform;
            // The mapping implies a 1080x1920 screen: (0 - 540) × 0.02 = -10.8, (0 - 960) × 0.02 =
            // -19.2, (810 - 540) × 0.02 = 5.4 and (1440 - 960) × 0.02 = 9.6.
            Vector2 start = new Vector2(-10.8f, -19.2f), end = new Vector2(5.4f, 9.6f);
            EngineLoop.Run(0.25f, FrameTime);
            // The checks treat the last Emit argument, 0.5, as the flight time. At 0.25 s, 1 - (1
            // - 0.5)² = 0.75, and the 0.2 tolerance allows for frame stepping.
            Assert.True(Vector2.Distance(Vector2.Lerp(start, end, 0.75f), coin.position) < 0.2f, coin.position.ToString()); // ease-out: 3/4 of the way at half time
            EngineLoop.Run(0.3f, FrameTime);
            // By 0.55 s the coin must sit on the end point itself, so the flight stops there.
            Assert.True(Vector2.Distance(end, coin.position) < 1e-3f, coin.position.ToString());
            Assert.Equal("UIEffectLayer", coin.parent.name);
        }

        /// <summary>
        /// The clip name playing on layer 0 stands for the animator state.
        /// </summary>
        private static string State(Transform t) => t.GetComponent<Animator>().GetCurrentAnimatorClipInfo(0)[0].clip.name;

        private static string[] Names(Transform t) => Enumerable.Range(0, t.childCount).Select(i => t.GetChild(i).name).ToArray();

        /// <summary>The viewer in the scene with its assets, made by Lua on a 400x300 holder (global Viewer).</summary>
        private static Transform StartViewer()
        {
            BattleScene.AddAssets(); // the sounds the viewer plays
            ViewerScene.AddAssets();
            EngineLoop.LoadScene("Viewer", ViewerScene.Build);
            Lua.DoString(@"
                local holder = CS.FairyGUI.GGraph()
                holder.width = 400
                holder.height = 300
                Holder = holder
                Viewer = CS.RenderImage(holder)");
            // All the checks below walk down from this model root.
            return GameObject.Find("SwordModelRoot").transform.Find("RenderImage/model_root");
        }

        [Fact]
        public void HeroAndSwordTransitionsLeaveTheRightModelsPlaying()
        {
            var modelRoot = StartViewer();
            // {0} picks the hero prefab and {1} the sword, and each completion increments the
            // global Called.
            const string show = "Viewer:LoadHeroAndSwordRoot('Prefabs/Hero/Hero_0{0}.prefab', 'Prefabs/Sword/Sword_0{1}.prefab', function() Called = (Called or 0) + 1 end)";
            Lua.DoString("Called = 0 " + string.Format(show, 1, 1));
            // Called is already 1 when DoString returns, so the callback runs inside that first
            // call. A Lua integer comes back as a long.
            Assert.Equal(1L, Lua.DoString("return Called")[0]);
            EngineLoop.Run(0.5f, FrameTime);
            var root = modelRoot.Find("HeroAndSword");
            // Only the first three of the root's five children are active in the hero-and-sword
            // view.
            Assert.Equal(new[] { true, true, true, false, false }, Names(root).Select(n => root.Find(n).gameObject.activeSelf));
            // A function rather than a variable, because the hero child is replaced further on.
            Transform hero() => root.Find("HeroRoot").GetChild(0);
            Transform swordRoot = root.Find("SwordRoot");
            Assert.Equal(("Hero_01(Clone)", "enter", "enter"), (hero().name, State(hero()), State(swordRoot)));
            Assert.All(Enumerable.Range(1, 6), i => Assert.Equal("Sword_01(Clone)", swordRoot.Find("SwordPosRoot" + i).GetChild(0).name));
            Assert.Equal("sword01_idle2", State(swordRoot.Find("SwordPosRoot6").GetChild(0).Find("Sword")));

            // Only the sword changes: the hero plays its change, the old swords leave, the new ones come in.
            Lua.DoString(string.Format(show, 1, 2));
            // Read straight after the call, before any frame has run.
            Assert.Equal(("change", "change1"), (State(hero()), State(swordRoot)));
            EngineLoop.Run(1.2f, FrameTime);
            Assert.Equal(new[] { "Sword_02(Clone)" }, Names(swordRoot.Find("SwordPosRoot1")));
            Assert.Equal("change2", State(swordRoot));

            // Only the hero changes: the old one plays out and is replaced, the swords stay.
            Lua.DoString(string.Format(show, 2, 2));
            Assert.Equal("out", State(hero()));
            EngineLoop.Run(1.2f, FrameTime);
            Assert.Equal(new[] { "Hero_02(Clone)" }, Names(root.Find("HeroRoot")));
            Assert.Equal(("enter", "Sword_02(Clone)"), (State(hero()), swordRoot.Find("SwordPosRoot3").GetChild(0).name));

            // The same again: the hero goes back to its show idle.
            Lua.DoString(string.Format(show, 2, 2));
            Assert.Equal("ShowIdle", State(hero()));
            // Four loads gave a count of 4, so each load reports its completion once.
            Assert.Equal(4L, Lua.DoString("return Called")[0]);
        }

        [Fact]
        public void SwordGalleryShowsTheSwordAndDimsTheOwnedOnes()
        {
            var modelRoot = StartViewer();
            // A CLR int array, so the C# side gets an int[] of owned sword numbers 1 and 5.
            Lua.DoString(@"
                local owned = CS.System.Array.CreateInstance(typeof(CS.System.Int32), 2)
                owned[0] = 1
                owned[1] = 5
                Viewer:LoadSwordShowRoot('Prefabs/Sword/Sword_03.prefab', 3, owned, function() end)");
            EngineLoop.Run(0.5f, FrameTime);
            var root = modelRoot.Find("HeroAndSword");
            // This view swaps the active children: the first three go off and the last two come
            // on.
            Assert.Equal(new[] { false, false, false, true, true }, Names(root).Select(n => root.Find(n).gameObject.activeSelf));
            var show = root.Find("SwordShowModelRoot");
            Assert.Equal(("Sword_03(Clone)", "sword01_idle2", "ss_enter"), (show.GetChild(0).name, State(show.GetChild(0).Find("Sword")), State(show)));

            // The six slots behind: the swords around the shown one, the owned ones dimmed.
            var slots = Enumerable.Range(1, 6).Select(i => root.Find("Background2/BgSwordRoot/BgSword" + i).GetChild(0)).ToArray();
            // The shown sword 3 is left out, so the six slots hold 1, 2, 4, 5, 6 and 7.
            Assert.Equal(new[] { "Sword_01(Clone)", "Sword_02(Clone)", "Sword_04(Clone)", "Sword_05(Clone)", "Sword_06(Clone)", "Sword_07(Clone)" }, slots.Select(s => s.name));
            // Each material's float _AlphaScale is read from its m_Floats dictionary.
            var alpha = slots.Select(s => TweenTests.GetField<Dictionary<int, float>>(s.Find("Sword/Mesh").GetComponent<Renderer>().material, "m_Floats")[Shader.PropertyToID("_AlphaScale")]);
            // The owned swords 1 and 5 are the first and fourth slots, at 0.3.
            Assert.Equal(new[] { 0.3f, 1f, 1f, 0.3f, 1f, 1f }, alpha);
        }

        [Fact]
        public void ViewerOnStageDrawsItsBackgroundAndTurnsUntilDisposedAndLeavesTheCameraForTheNext()
        {
            var modelRoot = StartViewer();
            var camera = GameObject.Find("BattleGame").transform.Find("Camera_ShowSwordModel").gameObject;
            Assert.False(camera.activeSelf); // off stage
            Lua.DoString(@"
                -- an 800x600 background under the holder, which sits at (200, 150) on it
                Background = CS.FairyGUI.GImage()
                Background.texture = CS.FairyGUI.NTexture(CS.UnityEngine.Texture2D(800, 600))
                Holder.x = 200
                Holder.y = 150
                CS.FairyGUI.GRoot.inst:AddChild(Background)
                CS.FairyGUI.GRoot.inst:AddChild(Holder)
                Viewer:SetBackground(Background)
                Viewer:StartRotate(2)");
            Assert.True(camera.activeSelf);
            var uv = modelRoot.parent.Find("background").GetComponent<MeshFilter>().mesh.uv;
            // The 400x300 holder at (200, 150) on the 800x600 background covers u from 200/800 =
            // 0.25 to 600/800 = 0.75 and v from 150/600 = 0.25 to 450/600 = 0.75.
            Assert.Equal(new[] { new Vector2(0.25f, 0.25f), new Vector2(0.25f, 0.75f), new Vector2(0.75f, 0.75f), new Vector2(0.75f, 0.25f) }, uv);
            EngineLoop.Run(0.1f, FrameTime);
            // 0.1 s is 6 frames, and 6 × 2 degrees = 12.
            Assert.Equal(12f, modelRoot.localRotation.eulerAngles.y, 1); // 2 degrees a frame

            Lua.DoString("Viewer:Dispose() CS.FairyGUI.GRoot.inst:RemoveChild(Background)");
            EngineLoop.Run(0.1f, FrameTime);
            // Another 6 frames after Dispose leave the angle unchanged, so the turning has
            // stopped.
            Assert.Equal(12f, modelRoot.localRotation.eulerAngles.y, 1);
            Lua.DoString("Viewer = CS.RenderImage(Holder)");
            // A new viewer on the same holder finds the camera off again until it is put on stage.
            Assert.False(camera.activeSelf);
        }

        [Fact]
        public void ScrollNumberCountsUpAndBattleToolKeepsItsCellFromLua()
        {
            // BattleTool's x and y are set from Lua and read back from C#, so both sides see the
            // same cell.
            var tool = (BattleTool)Lua.DoString(@"
                local go = CS.UnityEngine.GameObject('Score')
                local number = go:AddComponent(typeof(CS.ImmortalSword.Common.ScrollNumber))
                number:SetValue(5)
                number:TweenTo(25)
                local tool = go:AddComponent(typeof(CS.BattleTool))
                tool.x = 3
                tool.y = 4
                return tool")[0];
            var score = GameObject.Find("Score");
            // SetValue shows the value at once, and TweenTo only starts the count.
            Assert.Equal("5", score.GetComponent<TextMesh>().text);
            EngineLoop.Run(0.25f, FrameTime);
            var mid = int.Parse(score.GetComponent<TextMesh>().text);
            // Halfway through, the count is somewhere between the two values.
            Assert.InRange(mid, 10, 20);
            EngineLoop.Run(0.3f, FrameTime);
            // By 0.55 s the count has reached its target.
            Assert.Equal("25", score.GetComponent<TextMesh>().text);
            Assert.Equal((3, 4), (tool.x, tool.y));
        }
    }
}
