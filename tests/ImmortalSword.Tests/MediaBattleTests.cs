/*
 * Builds the host's battle scene through EngineLoop and checks what it plays: the audio sources,
 * the pooled effects under the battle effect layer, the season cycle, pause handling, camera shake
 * and fitting the field to the screen. SceneTest resets EngineLoop before and after each test, so
 * every test builds its own scene, usually through StartBattle. Requests go in either as Lua
 * strings (LuaMedia, LuaBattle, SetQuality) or as direct C# calls. Results are read off Unity
 * objects after EngineLoop.Run or Frame advances time. Tests that change the stored quality or the
 * static season-effect switch put them back in finally blocks, so a failed assertion still
 * restores them.
 */
using System;
using System.Linq;
using System.Reflection;
using Host;
using ImmortalSword.Battle;
using ImmortalSword.Battle.ComplexEffect;
using SelmeTix.Tween.Component;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace ImmortalSword.Tests
{
    /// <summary>Sound, music, effects and seasons in the host's battle scene, as the battle and Lua ask for them.</summary>
    public class MediaBattleTests : BattleSceneTest
    {
        /// <summary>The game's audio: [0] plays the music, [1] the sounds.</summary>
        private static AudioSource[] Sources() => Object.FindObjectOfType<SelmeTix.Media.Audio>().GetComponents<AudioSource>();

        /// <summary>
        /// Takes a snapshot of the effect layer's direct children at call time, active or not, so
        /// pooled instances still parented there count too; tests call it again after each step
        /// because a returned array does not follow later plays or recycles.
        /// </summary>
        private static Transform[] Effects() => Enumerable.Range(0, BattleSystem.EffectLayer.childCount).Select(BattleSystem.EffectLayer.GetChild).ToArray();

        /// <summary>
        /// The argument is appended to the LuaMedia class path and run as a Lua chunk, so it must
        /// be a complete call expression such as "PlaySound(80)".
        /// </summary>
        private static void LuaMedia(string call) => Lua.DoString("CS.ImmortalSword.LuaApi.LuaMedia." + call);

        /// <summary>
        /// Same pattern as LuaMedia, but on the LuaBattle class path.
        /// </summary>
        private static void LuaBattle(string call) => Lua.DoString("CS.ImmortalSword.LuaApi.LuaBattle." + call);

        /// <summary>The quality the player picks in the settings (1 = low); put back to the default after the test.</summary>
        private static void SetQuality(int quality) => Lua.DoString($"Main.SetQuality({quality})");

        /// <summary>
        /// Two requests for one id come before its clip has loaded: nothing plays at once, the load
        /// finishes within 0.1 s of frames, and the captured console shows no exception from a
        /// repeated load.
        /// </summary>
        [Fact]
        public void ASoundIdPlaysOnceLoadedAndARequestWhileLoadingIsDropped()
        {
            StartBattle();
            var sound = Sources()[1];
            var log = XLuaTests.CaptureConsole(() =>
            {
                LuaMedia("PlaySound(80)");
                LuaMedia("PlaySound(80)");
                Assert.False(sound.isPlaying);
                // Runs inside the capture so that anything logged when the load completes ends up
                // in the log.
                EngineLoop.Run(0.1f);
            });
            Assert.True(sound.isPlaying);
            // A second load of the same id would add its clip to the cache again and fail.
            Assert.DoesNotContain("Exception", log);

            // After a further second the clip has ended, so a new request for the now loaded id
            // plays without any frame being run.
            EngineLoop.Run(1f);
            Assert.False(sound.isPlaying);
            LuaMedia("PlaySound(80)");
            Assert.True(sound.isPlaying);
        }

        /// <summary>
        /// Builds the scene by hand instead of calling StartBattle, so the music can be checked
        /// before the first round; the half second lets the outside track start.
        /// </summary>
        [Fact]
        public void MusicSwitchesBetweenOutsideAndInsideBattle()
        {
            BattleScene.ApplyProjectSettings();
            BattleScene.AddAssets();
            EngineLoop.LoadScene("Battle", BattleScene.Build);
            EngineLoop.Run(0.5f);
            var music = Sources()[0];
            Assert.Equal("music_outside", music.clip.name);
            Assert.True(music.isPlaying);

            Assert.True(RunUntil(AimReady, 10f));
            Assert.Equal("music_battle", music.clip.name);
            // GameStop switches back to the outside track at once, without running a frame.
            LuaBattle("GameStop()");
            Assert.Equal("music_outside", music.clip.name);
            Assert.True(music.isPlaying);
        }

        [Fact]
        public void AnEffectByIdPlaysAndIsRecycledAfterItsDuration()
        {
            StartBattle();
            // The season's effect: id 101, a looping one-second particle effect at the layer's origin.
            var first = Assert.Single(Effects());
            Assert.Equal("fx_season_spring(Clone)", first.name);
            Assert.Equal(Vector3.zero, first.localPosition);
            Assert.True(first.GetComponent<ParticleSystem>().isEmitting);
            try
            {
                // Quality 1 stops the season effect but leaves its instance under the layer;
                // quality 2 plays it again.
                SetQuality(1);
                Assert.False(first.GetComponent<ParticleSystem>().isEmitting);
                // Played again before the stopped one's duration is over: a second instance.
                SetQuality(2);
                // Exactly one child other than first, so the replay took a new instance instead of
                // restarting the stopped one.
                var second = Assert.Single(Effects(), t => t != first);
                SetQuality(1);

                // 1.1 s is just past the one-second duration, yet both instances are still
                // children, because recycling waits for the next play.
                EngineLoop.Run(1.1f);
                Assert.Equal(2, Effects().Length);
                // After it, the next play recycles both and takes one of them back.
                SetQuality(2);
                Assert.Contains(Assert.Single(Effects()), new[] { first, second });
            }
            finally
            {
                // Restores the stored quality directly, without playing anything, and does so even
                // when an assertion above failed.
                PlayerPrefs.SetInt("Quality", 2);
            }
        }

        [Fact]
        public void LuaMediaSwitchesSilenceWhatTheGamePlays()
        {
            StartBattle();
            var sources = Sources();
            LuaMedia("SetMusicOn(false)");
            LuaMedia("SetSoundOn(false)");
            // Switching music off silences the playing source with no frame run.
            Assert.False(sources[0].isPlaying);

            // GameStop would choose the outside track, but with music off it stays silent; with
            // sound off the request plays nothing, even after time for loading.
            LuaBattle("GameStop()");
            LuaMedia("PlaySound(80)");
            EngineLoop.Run(0.1f);
            Assert.False(sources[0].isPlaying);
            Assert.False(sources[1].isPlaying);

            LuaMedia("SetSoundOn(true)");
            LuaMedia("PlaySound(80)");
            Assert.True(sources[1].isPlaying);
            LuaMedia("SetMusicOn(true)");
            // Switching music back on plays the outside track that GameStop chose while music was
            // off.
            Assert.Equal("music_outside", sources[0].clip.name);
            Assert.True(sources[0].isPlaying);
            LuaMedia("PauseMusic()");
            Assert.False(sources[0].isPlaying);
            LuaMedia("ResumeMusic()");
            Assert.True(sources[0].isPlaying);
        }

        /// <summary>
        /// Each season lasts one 60-second interval; Run(60f, 0.25f) covers it in 240 frames of
        /// 0.25 s.
        /// </summary>
        [Fact]
        public void TheSeasonChangesEveryIntervalWithACrossFade()
        {
            StartBattle();
            var season = Object.FindObjectOfType<SeasonController>();
            var spring = Assert.Single(Effects());
            Assert.Equal("spring", season.foreSeasonRenderer.sprite.name);

            EngineLoop.Run(60f, 0.25f);
            Assert.Equal("summer", season.foreSeasonRenderer.sprite.name);
            Assert.Equal("spring", season.backSeasonRenderer.sprite.name);
            // The fore renderer shows the new season and the back one keeps the old, while the
            // Animator runs ChangeAlpha to fade between them.
            Assert.Equal("ChangeAlpha", season.GetComponent<Animator>().GetCurrentAnimatorClipInfo(0)[0].clip.name);
            // Summer has no effect; spring's stops emitting.
            Assert.False(Assert.Single(Effects()).GetComponent<ParticleSystem>().isEmitting);

            EngineLoop.Run(60f, 0.25f);
            Assert.Equal("autumn", season.foreSeasonRenderer.sprite.name);
            Assert.Equal("summer", season.backSeasonRenderer.sprite.name);
            Assert.Contains(Effects(), t => t.name == "fx_season_autumn(Clone)" && t.GetComponent<ParticleSystem>().isEmitting);

            // Switched off, the playing effect stops; switched on again, it plays.
            try
            {
                // The instance method stops the effect, and the static setter turns it back on;
                // the finally leaves the static switch on for later scenes.
                season.DisableSeasonEffect();
                Assert.DoesNotContain(Effects(), t => t.GetComponent<ParticleSystem>().isEmitting);
                SeasonController.SetSeasonEffectEnable(true);
                Assert.Contains(Effects(), t => t.name == "fx_season_autumn(Clone)" && t.GetComponent<ParticleSystem>().isEmitting);
            }
            finally
            {
                SeasonController.SetSeasonEffectEnable(true);
            }
        }

        [Fact]
        public void ReenteringTheBattleSceneShowsALiveSeasonEffect()
        {
            StartBattle();
            try
            {
                // Two season effect instances, the first stopped and due back to the pool.
                SetQuality(1);
                SetQuality(2);
            }
            finally
            {
                PlayerPrefs.SetInt("Quality", 2);
            }

            // By now the stopped instance's duration is over; the reload below goes through
            // without EngineLoop.Reset, so stored quality and static state carry over into the new
            // scene.
            EngineLoop.Run(1.1f);
            EngineLoop.LoadScene("Battle", BattleScene.Build);
            Assert.True(RunUntil(AimReady, 10f));
            // Instances that went down with the old scene are not played again.
            var effect = Assert.Single(Effects());
            // The single effect must be a live instance of the new scene: active and emitting.
            Assert.True(effect.gameObject.activeInHierarchy);
            Assert.True(effect.GetComponent<ParticleSystem>().isEmitting);

            // Out of the battle before the test's reset: the reset would destroy the kept Timer before this
            // scene's SeasonController, whose OnDisable would then make a Timer the reset no longer sees.
            EngineLoop.LoadScene("Empty", () => { });
        }

        [Fact]
        public void PauseAndResumeReachLua()
        {
            StartBattle();
            // Registers a Lua counter on the event the resume raises.
            Lua.DoString("Resumed = 0 function OnResume() Resumed = Resumed + 1 end " +
                         "WindEvent:AddListener(Enum.WindEvent.UpdateLlandudnoCircle, OnResume)");
            try
            {
                var game = Object.FindObjectOfType<Game>();
                // SendMessage calls Game's OnApplicationPause as the engine would: pausing clears
                // ClientData's startTime, and resuming sets it again and fires the event once.
                game.SendMessage("OnApplicationPause", true);
                Assert.Equal(true, Lua.DoString("return ClientData:GetInstance().startTime == nil")[0]);
                game.SendMessage("OnApplicationPause", false);
                Assert.Equal(false, Lua.DoString("return ClientData:GetInstance().startTime == nil")[0]);
                // Lua integers come back through XLua as long, hence 1L.
                Assert.Equal(1L, Lua.DoString("return Resumed")[0]);
            }
            finally
            {
                // Removes the listener even when an assertion failed; the Resumed global stays
                // behind.
                Lua.DoString("WindEvent:RemoveListener(Enum.WindEvent.UpdateLlandudnoCircle, OnResume)");
            }
        }

        [Fact]
        public void AKillShowsItsEffectAndShakesTheCamera()
        {
            StartBattle();
            var camera = Camera.main.transform;
            var origin = camera.position;
            var shake = camera.GetComponent<CameraShake>();
            var player = new Player();
            // Plays as the host's player does until a kill effect appears, or gives up after 30 s.
            Assert.True(RunUntil(() => { player.Play(); return Effects().Any(t => t.name == "fx_hit_dead(Clone)"); }, 30f));
            Assert.Contains(Effects(), t => t.name.StartsWith("fx_point_hit_"));
            Assert.True(shake.BisOnShake);
            // While BisOnShake is set, the camera is off its starting point.
            Assert.NotEqual(origin, camera.position);

            // Every kill of the volley shakes it again; the camera is back where it stood when the shaking ends.
            Assert.True(RunUntil(() => !shake.BisOnShake, 5f));
            // Exact equality: the shake puts the camera back at precisely its starting position,
            // not just near it.
            Assert.Equal(origin, camera.position);
        }

        [Fact]
        public void AnIdEffectPreheatedWhileLoadingPlaysInTheWorldAndStopAllEndsTheLoopingOnes()
        {
            StartBattle();
            var log = XLuaTests.CaptureConsole(() =>
            {
                ImmortalSword.Media.Effect.Preheat(1007, 1);
                ImmortalSword.Media.Effect.Preheat(1007, 1); // while the first load runs
                ImmortalSword.Media.Effect.PlayOnWorld(1007, new Vector3(1f, 2f, 0f));
                EngineLoop.Run(0.1f);
            });
            Assert.DoesNotContain("Exception", log);
            var played = Object.FindObjectsOfType<ParticleSystem>().Single(p => p.name == "fx_x_light_hit(Clone)" && p.gameObject.activeInHierarchy);
            // No parent means the effect sits at the scene root, and its world position is exactly
            // the requested point.
            Assert.Equal((null, new Vector3(1f, 2f, 0f)), (played.transform.parent, played.transform.position));

            // The season's effect loops.
            ImmortalSword.Media.Effect.StopAll();
            // The layer is emptied, including the season effect, and the world-placed effect is
            // deactivated too.
            Assert.Empty(Effects());
            Assert.False(played.gameObject.activeInHierarchy);
        }

        [Fact]
        public void ALinkerUnderARotatedSourcePointsAtItsDestination()
        {
            StartBattle();
            var src = new GameObject("Source").transform;
            // A 90-degree turn about z, so the source's local axes differ from world axes.
            src.rotation = Quaternion.Euler(0f, 0f, 90f);
            var dest = new GameObject("Dest").transform;
            dest.position = new Vector3(3f, 0f, 0f);
            // Under the source, as EffectUtils.PlayLinker takes it from its pool (whose template is static, so
            // gone with an earlier test's scene).
            var linker = new GameObject("EffectLinker").AddComponent<ImmortalSword.Media.EffectLinker>();
            // Passing false keeps local identity under the source, so the linker inherits its
            // rotation.
            linker.transform.SetParent(src, false);
            linker.Initial(1001, src, dest);
            EngineLoop.Frame(FrameTime);
            // Forward points along world right, toward Dest at (3, 0, 0), although the parent is
            // rotated.
            Assert.True(Vector3.Distance(Vector3.right, linker.transform.forward) < 1e-4f);
            // Local z scale equals the distance from Source at the origin to Dest, 3 units.
            Assert.Equal(3f, linker.transform.localScale.z, 4);
        }

        [Fact]
        public void AChainHitPlaysItsSound()
        {
            StartBattle();
            ImmortalSword.Media.AudioUtils.PlayChainHit();
            EngineLoop.Run(0.1f);
            // Reads the third AudioSource on ImmortalSword.Media.Audio, which is not the SelmeTix
            // type that Sources reads.
            Assert.True(Object.FindObjectOfType<ImmortalSword.Media.Audio>().GetComponents<AudioSource>()[2].isPlaying);
        }

        [Fact]
        public void TheFieldIsFittedToTheScreen()
        {
            StartBattle();
            var size = BattleSystem.Args.scene.Size;
            // Half the field's height as orthographic size fits the whole field height on screen.
            Assert.Equal(size.y * 0.5f, Camera.main.orthographicSize);
            // The hero 2 units above the bottom edge, the right wall half a unit beyond the right edge.
            Assert.Equal(new Vector2(0f, -size.y * 0.5f + 2f), (Vector2)BattleSystem.Immortal.transform.position);
            Assert.Equal(new Vector2(size.x * 0.5f + 0.5f, 0f), (Vector2)GameObject.Find("RightWall").transform.position);
            // The fitting happens without any SceneAdapt component in the scene.
            Assert.Empty(Object.FindObjectsOfType<SceneAdapt>());
        }

        private static void SetSerialized(object target, string field, object value)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            var type = target.GetType();
            while (type.GetField(field, flags) == null) type = type.BaseType;
            type.GetField(field, flags).SetValue(target, value);
        }

        [Fact]
        public void ThousandSwordPlaysItsTweensInTurnEachTimeItIsPlayed()
        {
            StartBattle();
            // A rune prefab: three swords falling from y 8 to 0 in 0.3 s, 0.22 s apart (each starts on the
            // next 0.05 s frame: 0.25 s apart); the effect lasts 2 s.
            var prefab = EngineLoop.NewAsset("thousand_sword");
            var effect = prefab.AddComponent<ThousandSword>();
            SetSerialized(effect, "duration", 2f);
            SetSerialized(effect, "playInterval", 0.22f);
            var swords = new TweenPrefab[3];
            for (var i = 0; i < swords.Length; i++)
            {
                var sword = new GameObject("Sword" + i);
                // Swords start inactive; ThousandSword activates them in turn, and heights reports
                // -1 for an inactive one.
                sword.SetActive(false);
                sword.transform.SetParent(prefab.transform, false);
                var move = sword.AddComponent<TweenPosition>();
                SetSerialized(move, "from", new Vector3(i, 8f, 0f));
                SetSerialized(move, "to", new Vector3(i, 0f, 0f));
                swords[i] = sword.AddComponent<TweenPrefab>();
                SetSerialized(swords[i], "duration", 0.3f);
            }

            SetSerialized(effect, "prefabs", swords);
            Func<Transform, float[]> heights = t => Enumerable.Range(0, 3)
                .Select(i => t.GetChild(i).gameObject.activeSelf ? t.GetChild(i).localPosition.y : -1f).ToArray();

            SelmeTix.Media.Effect.PlayOnParent(prefab, BattleSystem.EffectLayer);
            var played = Effects().Single(t => t.name == "thousand_sword(Clone)");
            // Sword 0 starts on play: after 0.1 s, a third of its 0.3 s, it falls from 8 to 8·2/3.
            EngineLoop.Run(0.1f, 0.05f);
            Assert.Equal(new[] { 8f * 2f / 3f, -1f, -1f }, heights(played), new FloatEq());
            EngineLoop.Run(0.2f, 0.05f);
            // At 0.3 s sword 0 has landed; sword 1, started at 0.25 s, has run 0.05 s, a sixth of
            // its fall, so it is at 8·5/6.
            Assert.Equal(new[] { 0f, 8f * 5f / 6f, -1f }, heights(played), new FloatEq());
            EngineLoop.Run(0.5f, 0.05f);
            // By 0.8 s sword 2, started at 0.5 s, has landed too.
            Assert.Equal(new[] { 0f, 0f, 0f }, heights(played), new FloatEq());

            // Past its duration it goes back to the pool; played again, it starts over.
            EngineLoop.Run(1.4f, 0.05f);
            SelmeTix.Media.Effect.PlayOnParent(prefab, BattleSystem.EffectLayer);
            // 2.2 s in, past the 2 s duration; the same instance comes back under the layer, with
            // sword 0 at its starting height and the others hidden again.
            Assert.Equal(BattleSystem.EffectLayer, played.parent);
            Assert.Equal(new[] { 8f, -1f, -1f }, heights(played), new FloatEq());
        }

        private class FloatEq : System.Collections.Generic.IEqualityComparer<float>
        {
            public bool Equals(float x, float y) => Math.Abs(x - y) < 1e-3f;

            /// <summary>
            /// A constant hash sends every comparison to Equals, so values within the tolerance
            /// never differ by hash.
            /// </summary>
            public int GetHashCode(float obj) => 0;
        }
    }
}
