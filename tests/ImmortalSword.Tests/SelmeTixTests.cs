/*
 * Exercises engine-side helpers on the EngineLoop clock: Timer timeouts, intervals, coroutines and
 * FrameEvent; SimpleTween players and the TweenPrefab components; the TimeoutMonitor, PrefabPool,
 * SpriteCluster and YieldWaitSeconds tools; and the Audio and Effect services. Each test advances
 * time with EngineLoop.Run(total, step) or EngineLoop.Frame, then asserts what has fired. The
 * expected counts follow from the step size; for example, a 0.25 second interval checked every 0.1
 * seconds first fires at 0.3. Reflection helpers on TweenTests set and read the non-public fields
 * a prefab would carry. Destroyed objects are checked with ==, which the engine's Object equality
 * treats as null.
 */
using System.Collections;
using System.Collections.Generic;
using ImmortalSword.Common;
using SelmeTix.Media;
using SelmeTix.Time;
using SelmeTix.Tween;
using SelmeTix.Tween.Component;
using SelmeTix.Unity;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace ImmortalSword.Tests
{
    public class TimerTests : SceneTest
    {
        [Fact]
        public void TimeoutFiresOnceAfterItsTime()
        {
            var fired = 0;
            // At 0.4 seconds the timeout is still pending, and by 1.4 seconds it has fired exactly
            // once.
            Timer.SetTimeout(0.5f, () => fired++);
            EngineLoop.Run(0.4f, 0.1f);
            Assert.Equal(0, fired);
            EngineLoop.Run(1f, 0.1f);
            Assert.Equal(1, fired);
        }

        [Fact]
        public void IntervalRunsOnScaledOrUnscaledTime()
        {
            int scaled = 0, unscaled = 0;
            Timer.SetInterval(1f, () => scaled++);
            Timer.SetInterval(1f, () => unscaled++, true);
            // With timeScale at 0.5, four seconds of steps give two seconds of scaled time. The
            // scaled interval therefore fires twice, while the one created with true fires four
            // times.
            Time.timeScale = 0.5f;
            EngineLoop.Run(4f, 0.1f);
            Assert.Equal(2, scaled);
            Assert.Equal(4, unscaled);
        }

        [Fact]
        public void UpdateIntervalGetsTheElapsedTime()
        {
            var passed = new List<float>();
            // This overload passes the time gathered since the last call. With 0.1 steps the 0.25
            // interval is first reached at 0.3, and the count then restarts from zero. One second
            // therefore gives calls at 0.3, 0.6 and 0.9, each receiving 0.3.
            Timer.SetInterval(0.25f, dt => passed.Add(dt));
            EngineLoop.Run(1f, 0.1f);
            Assert.Equal(3, passed.Count);
            Assert.All(passed, dt => Assert.Equal(0.3f, dt, 3));
        }

        [Fact]
        public void ResetRestartsAndCancelStopsAndClearsTheId()
        {
            var fired = 0;
            var id = Timer.SetTimeout(1f, () => fired++);
            EngineLoop.Run(0.8f, 0.1f);
            // Resetting at 0.8 seconds restarts the full 1 second, so the timeout is still pending
            // 0.8 seconds later and fires within the next 0.3.
            Timer.ResetTimeout(id, 1f);
            EngineLoop.Run(0.8f, 0.1f);
            Assert.Equal(0, fired);
            EngineLoop.Run(0.3f, 0.1f);
            Assert.Equal(1, fired);

            var other = Timer.SetInterval(0.1f, () => fired++);
            // Cancelling through ref also sets the caller's id to 0, and the interval never adds
            // to fired.
            Timer.CancelInterval(ref other);
            EngineLoop.Run(1f, 0.1f);
            Assert.Equal(0u, other);
            Assert.Equal(1, fired);
        }

        [Fact]
        public void CoroutineWaitsAndCanBeCancelled()
        {
            var steps = new List<int>();
            IEnumerator Routine()
            {
                steps.Add(1);
                yield return new WaitForSeconds(1f);
                steps.Add(2);
                yield return null;
                steps.Add(3);
            }

            // SetCoroutine runs the routine up to its first yield at once, so step 1 is recorded
            // before any frame.
            Timer.SetCoroutine(Routine());
            Assert.Equal(new[] { 1 }, steps);
            EngineLoop.Run(1.2f, 0.1f);
            Assert.Equal(new[] { 1, 2, 3 }, steps);

            steps.Clear();
            var running = Timer.SetCoroutine(Routine());
            // Cancelling right after the start leaves only the first step, which already ran
            // synchronously.
            Timer.CancelCoroutine(running);
            EngineLoop.Run(2f, 0.1f);
            Assert.Equal(new[] { 1 }, steps);
        }

        [Fact]
        public void FrameEventRunsOnceOnTheNextTick()
        {
            var runs = 0;
            var frameEvent = new FrameEvent(() => runs++);
            // Invokes made before a tick are merged into one run on that tick, and an Invoke after
            // the tick queues another run.
            frameEvent.Invoke();
            frameEvent.Invoke();
            Assert.Equal(0, runs);
            EngineLoop.Frame();
            Assert.Equal(1, runs);
            frameEvent.Invoke();
            EngineLoop.Frame();
            Assert.Equal(2, runs);
        }
    }

    public class TweenTests : SceneTest
    {
        [Fact]
        public void PlayRunsTheCurveToTheEndThenCallsThen()
        {
            var values = new List<float>();
            var done = 0;
            // Play reports IsPlaying at once. EaseIn gives 0.25 at half the duration, which is 0.5
            // squared, and it ends on exactly 1 before Then runs once.
            var player = SimpleTween.EaseIn(values.Add, 1f).Then(() => done++);
            player.Play();
            Assert.True(player.IsPlaying);
            EngineLoop.Run(0.5f, 0.1f);
            Assert.Equal(0.25f, values[values.Count - 1], 3);
            EngineLoop.Run(0.6f, 0.1f);
            Assert.False(player.IsPlaying);
            Assert.Equal(1f, values[values.Count - 1]);
            Assert.Equal(1, done);
        }

        [Fact]
        public void InversePlaysFromOneToZeroAndChainsTheNextPlayer()
        {
            var first = new List<float>();
            var second = new List<float>();
            var next = SimpleTween.Linear(second.Add, 0.2f);
            // The second argument plays in reverse, so the setter gets 1 as soon as Play is called
            // and the tween ends on 0. The player given to Then starts when this one finishes and
            // runs forward to 1.
            SimpleTween.Linear(first.Add, 0.5f).Then(next).Play(false, true);
            Assert.Equal(1f, first[0]);
            EngineLoop.Run(0.6f, 0.1f);
            Assert.Equal(0f, first[first.Count - 1]);
            Assert.True(next.IsPlaying);
            EngineLoop.Run(0.3f, 0.1f);
            Assert.Equal(1f, second[second.Count - 1]);
        }

        [Fact]
        public void InterruptSkipsTheCallbackAndCompleteJumpsToTheEnd()
        {
            var value = -1f;
            var done = 0;
            var player = SimpleTween.Linear(v => value = v, 1f).Then(() => done++);
            player.Play();
            EngineLoop.Run(0.5f, 0.1f);
            // Interrupt(true) puts the value back to 0 and drops the Then callback, which stays
            // uncalled even after the full duration has passed.
            player.Interrupt(true);
            Assert.Equal(0f, value);
            EngineLoop.Run(1f, 0.1f);
            Assert.Equal(0, done);

            player.Play();
            // Complete jumps to the end value and runs Then synchronously, leaving the player
            // stopped.
            player.Complete();
            Assert.Equal(1f, value);
            Assert.Equal(1, done);
            Assert.False(player.IsPlaying);
        }

        /// <summary>
        /// Records the last progress value passed to UpdateTween.
        /// </summary>
        private class TestTween : TweenComponent
        {
            public float Last = -1f;

            public override void UpdateTween(float t) => Last = t;
        }

        [Fact]
        public void TweenPrefabDrivesItsComponentsAndRaisesOnComplete()
        {
            // The private fields are set on the asset before Instantiate, so the instance starts
            // with the target position, the duration and its own copy of onComplete.
            var prefab = EngineLoop.NewAsset("Tween");
            var position = prefab.AddComponent<TweenPosition>();
            Set(position, "to", new Vector3(2f, 0f, 0f));
            var tweenPrefab = prefab.AddComponent<TweenPrefab>();
            Set(tweenPrefab, "duration", 0.5f);
            var completed = new UnityEvent();
            Set(tweenPrefab, "onComplete", completed);

            var instance = Object.Instantiate(tweenPrefab);
            // TestTween is added to the instance after it is made, and it holds -1 until a tween
            // updates it.
            var probe = instance.gameObject.AddComponent<TestTween>();
            Assert.Equal(-1f, probe.Last);
            var ends = 0;
            // The listener is added to the instance's copied event, which is read through
            // reflection because the field is not public.
            GetField<UnityEvent>(instance, "onComplete").AddListener(() => ends++);
            // Play(false) moves the instance to the "to" position of (2,0,0) and raises onComplete
            // once. Play(true) then runs it back to the zero start position.
            instance.Play(false);
            EngineLoop.Run(0.6f, 0.1f);
            Assert.Equal(new Vector3(2f, 0f, 0f), instance.transform.localPosition);
            Assert.Equal(1, ends);
            instance.Play(true);
            EngineLoop.Run(0.6f, 0.1f);
            Assert.Equal(Vector3.zero, instance.transform.localPosition);
        }

        [Fact]
        public void ScrollNumberCountsToTheValueWithShortText()
        {
            var go = new GameObject("Number");
            var number = go.AddComponent<ScrollNumber>();
            // The TextMesh is read from the object after only ScrollNumber was added, and the
            // counter's text appears there.
            var text = go.GetComponent<TextMesh>();
            number.SetValue(0);
            number.TweenTo(3);
            // At 30 frames a second, counting from 0 to 3 shows 1 after 0.15 seconds and the final
            // 3 after 0.45 seconds.
            EngineLoop.Run(0.15f, 1f / 30f);
            Assert.Equal("1", text.text);
            EngineLoop.Run(0.3f, 1f / 30f);
            Assert.Equal("3", text.text);

            // The invariant culture fixes the decimal separator, so 1500 is written as "1.50K",
            // and the short form is drawn at character size 0.85.
            System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            number.TweenTo(1500);
            EngineLoop.Run(0.6f, 1f / 30f);
            Assert.Equal("1.50K", text.text);
            Assert.Equal(0.85f, text.characterSize, 3);
        }

        /// <summary>
        /// Sets a non-public instance field by name on the object's runtime type. A wrong name
        /// makes GetField return null, and the call then throws.
        /// </summary>
        internal static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(target, value);
        }

        /// <summary>
        /// Reads a non-public instance field found the same way and casts it to T.
        /// </summary>
        internal static T GetField<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .GetValue(target);
        }
    }

    public class UnityToolTests : SceneTest
    {
        [Fact]
        public void TimeoutMonitorFiresExpiredItemsInOrderAtMostOncePerInterval()
        {
            var fired = new List<int>();
            // Items fire in order of expiry, not in the order they were added. After 0.5 seconds,
            // item 1 (0.2) fires before item 2 (0.4), while item 3 (5) keeps waiting.
            var monitor = new TimeoutMonitor<int>(4, 1f, fired.Add);
            monitor.Add(2, 0.4f);
            monitor.Add(1, 0.2f);
            monitor.Add(3, 5f);
            EngineLoop.Run(0.5f, 0.1f);
            monitor.CheckTimeouts();
            Assert.Equal(new[] { 1, 2 }, fired);

            // Item 4 has expired by the check 0.3 seconds later, but that check comes less than
            // the 1 second interval after the last one and fires nothing. The check at 1.1 seconds
            // fires it.
            monitor.Add(4, 0.1f);
            EngineLoop.Run(0.3f, 0.1f);
            monitor.CheckTimeouts();
            Assert.Equal(2, fired.Count);
            EngineLoop.Run(0.8f, 0.1f);
            monitor.CheckTimeouts();
            Assert.Equal(new[] { 1, 2, 4 }, fired);

            // ForceAllTimeout fires the remaining item 3 at once, and after Clear there is nothing
            // left to force.
            monitor.ForceAllTimeout();
            Assert.Equal(new[] { 1, 2, 4, 3 }, fired);
            monitor.Add(5, 0f);
            monitor.Clear();
            monitor.ForceAllTimeout();
            Assert.Equal(4, fired.Count);
        }

        private class Marker : MonoBehaviour
        {
            [SerializeField] public int Value;
        }

        [Fact]
        public void PrefabPoolPlacesRecyclesAndDestroysPastItsSize()
        {
            var prefab = EngineLoop.NewAsset("Marker").AddComponent<Marker>();
            prefab.Value = 7;
            // The pool keeps at most 4 idle instances. OnInstantiate is hooked before Preheat, so
            // the two preheated copies are counted.
            var pool = new PrefabPool<Marker>("Markers", prefab, 4);
            var created = 0;
            pool.OnInstantiate += m => created++;
            pool.Preheat(2);
            Assert.Equal(2, pool.Root.childCount);

            var parent = new GameObject("Parent").transform;
            parent.position = new Vector3(10f, 0f, 0f);
            // The position is taken relative to the parent: (1,2,0) under a parent at (10,0,0)
            // lands at (11,2,0).
            var marker = pool.Get(parent, new Vector3(1f, 2f, 0f), Quaternion.Euler(0f, 0f, 90f));
            Assert.Equal(7, marker.Value);
            Assert.Same(parent, marker.transform.parent);
            Assert.Equal(new Vector3(11f, 2f, 0f), marker.transform.position);
            Assert.True(marker.gameObject.activeInHierarchy);

            Assert.True(pool.Recycle(marker));
            Assert.Same(pool.Root, marker.transform.parent);
            Assert.False(marker.gameObject.activeSelf);
            // The recycled instance is handed out again, and the overload without a parent places
            // it at that world position.
            Assert.Same(marker, pool.Get(new Vector3(3f, 3f, 0f)));
            Assert.Equal(new Vector3(3f, 3f, 0f), marker.transform.position);

            var extra = new List<Marker>();
            // Six Gets take the one idle copy and create five more, making seven in all. Recycling
            // the six keeps four idle and destroys two, which compare equal to null only after the
            // frame.
            for (var i = 0; i < 6; i++) extra.Add(pool.Get(parent));
            foreach (var m in extra) pool.Recycle(m);
            EngineLoop.Frame();
            Assert.Equal(2, extra.FindAll(m => m == null).Count);
            Assert.Equal(7, created);

            // Clear destroys the pooled copies, so after a frame every recycled marker compares
            // equal to null.
            pool.Clear();
            EngineLoop.Frame();
            Assert.True(extra.TrueForAll(m => m == null));
        }

        [Fact]
        public void SpriteClusterColoursEveryChildSprite()
        {
            var root = new GameObject("Cluster");
            // The children are made and the cluster is added while the root is inactive. After
            // activation, the cluster's Color reads as the first child's red.
            root.SetActive(false);
            for (var i = 0; i < 2; i++)
            {
                var child = new GameObject("Sprite" + i);
                child.transform.SetParent(root.transform);
                child.AddComponent<SpriteRenderer>().color = i == 0 ? Color.red : Color.blue;
            }

            var cluster = root.AddComponent<SpriteCluster>();
            root.SetActive(true);
            Assert.Equal(Color.red, cluster.Color);
            var material = new Material();
            // Setting Color and SharedMaterial on the cluster applies them to every child
            // SpriteRenderer.
            cluster.Color = Color.green;
            cluster.SharedMaterial = material;
            foreach (var sprite in root.GetComponentsInChildren<SpriteRenderer>())
            {
                Assert.Equal(Color.green, sprite.color);
                Assert.Same(material, sprite.sharedMaterial);
            }
        }

        [Fact]
        public void YieldWaitSecondsWaitsAgainAfterReset()
        {
            var ticks = new List<float>();
            // One YieldWaitSeconds is reused: Reset re-arms it, so the second yield waits another
            // full 0.5 seconds. With 0.1 steps, each wait ends within 0.5 to 0.61 seconds.
            var wait = new YieldWaitSeconds(0.5f, false);
            IEnumerator Routine()
            {
                yield return wait;
                ticks.Add(Time.time);
                wait.Reset(0.5f, false);
                yield return wait;
                ticks.Add(Time.time);
            }

            var start = Time.time;
            Timer.SetCoroutine(Routine());
            EngineLoop.Run(1.2f, 0.1f);
            Assert.Equal(2, ticks.Count);
            Assert.InRange(ticks[0] - start, 0.5f, 0.61f);
            Assert.InRange(ticks[1] - ticks[0], 0.5f, 0.61f);
        }
    }

    public class MediaTests : SceneTest
    {
        [Fact]
        public void MusicAndSoundSwitchesAndVolumes()
        {
            // 441000 samples at 44100 Hz make a 10 second music clip, and the sound clip is 1
            // second long.
            var music = AudioClip.Create("music", 441000, 1, 44100, false);
            var sound = AudioClip.Create("hit", 44100, 1, 44100, false);
            var sources = new List<AudioSource>();
            Audio.MusicOn = true;
            Audio.PlayMusic(music);
            // The Audio object holds two sources; the first is used for music and the second for
            // sounds.
            sources.AddRange(Object.FindObjectOfType<Audio>().GetComponents<AudioSource>());
            AudioSource musicSource = sources[0], soundSource = sources[1];
            Assert.True(musicSource.isPlaying);

            // Switching music off stops it, and ResumeMusic does nothing while music is off.
            // Switching music back on resumes the track.
            Audio.MusicOn = false;
            Assert.False(musicSource.isPlaying);
            Audio.ResumeMusic();
            Assert.False(musicSource.isPlaying);
            Audio.MusicOn = true;
            Assert.True(musicSource.isPlaying);
            Audio.PauseMusic();
            Assert.False(musicSource.isPlaying);
            Audio.ResumeMusic();
            Assert.True(musicSource.isPlaying);
            // After StopMusic, turning music off and on again does not restart it.
            Audio.StopMusic();
            Audio.MusicOn = false;
            Audio.MusicOn = true;
            Assert.False(musicSource.isPlaying);

            // PlaySound is ignored while sound is off.
            Audio.SoundOn = false;
            Audio.PlaySound(sound);
            Assert.False(soundSource.isPlaying);
            Audio.SoundOn = true;
            Audio.PlaySound(sound);
            Assert.True(soundSource.isPlaying);

            Audio.MusicVolume = 0.3f;
            Audio.SoundVolume = 0.6f;
            Assert.Equal(0.3f, musicSource.volume);
            Assert.Equal(0.6f, Audio.SoundVolume);
        }

        /// <summary>
        /// Builds a prefab asset with a ParticleSystem whose loop flag and duration decide when
        /// Effect recycles it.
        /// </summary>
        private static GameObject EffectPrefab(bool loop, float duration)
        {
            var prefab = EngineLoop.NewAsset("Spark");
            var particle = prefab.AddComponent<ParticleSystem>();
            var main = particle.main;
            main.loop = loop;
            main.duration = duration;
            return prefab;
        }

        [Fact]
        public void EffectPlaysAndIsRecycledAfterItsDuration()
        {
            var prefab = EffectPrefab(false, 1f);
            var parent = new GameObject("Parent").transform;
            // The returned id identifies this play of the effect for Stop and StopEmit.
            var id = Effect.PlayOnParent(prefab, parent, new Vector3(1f, 0f, 0f));
            var instance = parent.GetChild(0);
            Assert.True(instance.GetComponent<ParticleSystem>().isPlaying);
            Assert.Equal(new Vector3(1f, 0f, 0f), instance.position);

            // After 1.5 seconds the one second effect has been recycled off the parent. The next
            // play of the same prefab reuses that instance with a new id at the new position.
            EngineLoop.Run(1.5f, 0.1f);
            var second = Effect.PlayOnWorld(prefab, new Vector3(0f, 5f, 0f));
            Assert.NotEqual(id, second);
            Assert.Equal(0, parent.childCount);
            Assert.Same(instance, Object.FindObjectOfType<ParticleSystem>().transform);
            Assert.Equal(new Vector3(0f, 5f, 0f), instance.position);
        }

        [Fact]
        public void StopEmitGivesALoopingEffectItsDurationAndStopRecyclesAtOnce()
        {
            var loop = EffectPrefab(true, 0.5f);
            var parent = new GameObject("Parent").transform;
            var id = Effect.PlayOnParent(loop, parent);
            var particle = parent.GetChild(0).GetComponent<ParticleSystem>();
            // A looping effect is not recycled, however long it runs.
            EngineLoop.Run(3f, 0.1f);
            Effect.PlayOnParent(EffectPrefab(false, 9f), parent);
            Assert.Equal(2, parent.childCount);

            // StopEmit stops emission and then lets the effect run its 0.5 second duration, so
            // within 1.1 seconds it has been recycled off the parent.
            Effect.StopEmit(id);
            Assert.False(particle.isEmitting);
            EngineLoop.Run(1.1f, 0.1f);
            var last = Effect.PlayOnParent(EffectPrefab(false, 9f), parent);
            Assert.Equal(2, parent.childCount);
            Assert.NotSame(parent, particle.transform.parent);

            // Stop and StopAll remove effects from the parent at once.
            Effect.Stop(last);
            Assert.Equal(1, parent.childCount);
            Effect.StopAll();
            Assert.Equal(0, parent.childCount);
            Effect.PlayOnParent(loop, parent); // still playing there when the caches go
            // Clear destroys the pooled instances, including the one that first played the looping
            // prefab, and one frame later nothing is left on the parent. The destroyed particle
            // compares equal to null through the engine's Object equality.
            Effect.Clear();
            EngineLoop.Frame();
            Assert.Equal(0, parent.childCount);
            Assert.True(particle == null);
        }
    }
}
