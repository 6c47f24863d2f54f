/*
 * Turns a duration and an easing curve into a player that pushes update(curve(t)) while t goes
 * from 0 to 1, ticked through Timer.SetInterval. Every factory funnels into OneDimension, which
 * wraps the update action and the curve in a private Player. Play cancels any interval already
 * running, resets the elapsed time, applies the start value at once and registers Tick. Tick adds
 * each delta and applies the fraction elapsed, wrapping it when looping and otherwise calling
 * Finish. Finish applies the end value, runs the Then callbacks and then plays the chained player.
 */
using System;
using SelmeTix.Time;

namespace SelmeTix.Tween
{
    /// <summary>
    /// Makes tween players that call update(curve(t)) while t runs from 0 to 1 over the duration,
    /// driven by the Timer each frame (or at the fps given to Play). The bool chooses unscaled time.
    /// </summary>
    public static class SimpleTween
    {
        public static ITweenPlayer Linear(Action<float> update, float duration, bool unscaled = false)
        {
            return OneDimension(update, Curve.Linear, duration, unscaled);
        }

        public static ITweenPlayer EaseIn(Action<float> update, float duration, bool unscaled = false)
        {
            return OneDimension(update, Curve.EaseIn, duration, unscaled);
        }

        public static ITweenPlayer EaseOut(Action<float> update, float duration, bool unscaled = false)
        {
            return OneDimension(update, Curve.EaseOut, duration, unscaled);
        }

        public static ITweenPlayer EaseInOut(Action<float> update, float duration, bool unscaled = false)
        {
            return OneDimension(update, Curve.EaseInOut, duration, unscaled);
        }

        public static ITweenPlayer EaseOutBack(Action<float> update, float duration, bool unscaled = false)
        {
            return OneDimension(update, Curve.EaseOutBack, duration, unscaled);
        }

        /// <summary>
        /// curve.Evaluate is bound here, so a null curve fails when the player is made rather than
        /// on its first tick.
        /// </summary>
        public static ITweenPlayer AnimationCurve(Action<float> update, UnityEngine.AnimationCurve curve, float duration, bool unscaled = false)
        {
            return OneDimension(update, curve.Evaluate, duration, unscaled);
        }

        public static ITweenPlayer OneDimension(Action<float> update, Func<float, float> curve, float duration, bool unscaled = false)
        {
            return new Player(update, curve, duration, unscaled);
        }

        private class Player : ITweenPlayer
        {
            private readonly Action<float> _update;
            private readonly Func<float, float> _curve;
            private readonly float _duration;
            private readonly bool _unscaled;
            /// <summary>
            /// Tick is wrapped once in the constructor, so every Play hands the timer this same
            /// delegate instead of creating a new one.
            /// </summary>
            private readonly Action<float> _tick;
            private Action _done;
            private ITweenPlayer _next;
            private uint _timerId;
            private float _playDuration;
            private float _elapsed;
            private bool _loop;
            private bool _inverse;

            public Player(Action<float> update, Func<float, float> curve, float duration, bool unscaled)
            {
                _update = update;
                _curve = curve;
                _duration = duration;
                _unscaled = unscaled;
                _tick = Tick;
            }

            public bool IsPlaying => _timerId != 0;

            public ITweenPlayer Then(ITweenPlayer next)
            {
                // Only one follower is kept, so a second call replaces the first; Then(Action)
                // instead combines its callbacks, and all of them run in the order they were
                // added.
                _next = next;
                return this;
            }

            public ITweenPlayer Then(Action done)
            {
                _done += done;
                return this;
            }

            public ITweenPlayer Play() => Play(0f, false, false, _duration);

            public ITweenPlayer Play(float fps) => Play(fps, false, false, _duration);

            public ITweenPlayer Play(bool loop) => Play(0f, loop, false, _duration);

            public ITweenPlayer Play(float fps, bool loop) => Play(fps, loop, false, _duration);

            public ITweenPlayer Play(bool loop, float duration) => Play(0f, loop, false, duration);

            public ITweenPlayer Play(float fps, bool loop, float duration) => Play(fps, loop, false, duration);

            public ITweenPlayer Play(bool loop, bool inverse, float duration) => Play(0f, loop, inverse, duration);

            public ITweenPlayer Play(bool loop, bool inverse) => Play(0f, loop, inverse, _duration);

            /// <summary>
            /// Playing again restarts from the start value without firing the completion.
            /// </summary>
            public ITweenPlayer Play(float fps, bool loop, bool inverse, float duration)
            {
                Timer.CancelInterval(ref _timerId);
                _loop = loop;
                _inverse = inverse;
                _playDuration = duration;
                _elapsed = 0f;
                Apply(0f);
                // A positive fps becomes the interval in seconds, so 30 gives about 0.033; zero or
                // a negative fps gives 0.
                _timerId = Timer.SetInterval(fps > 0f ? 1f / fps : 0f, _tick, _unscaled);
                return this;
            }

            private void Apply(float t)
            {
                // With _inverse set, t is mirrored before the curve, so a reverse run goes from
                // curve(1) to curve(0), and Apply(0f) and Apply(1f) mean the start and end of this
                // run rather than of the curve.
                _update(_curve(_inverse ? 1f - t : t));
            }

            private void Tick(float deltaTime)
            {
                _elapsed += deltaTime;
                // Worked case: with a duration of 2 and ticks of 0.5, the first three ticks apply
                // t = 0.25, 0.5 and 0.75, and the tick that brings elapsed to 2.0 goes on to loop
                // or finish.
                if (_elapsed < _playDuration)
                {
                    Apply(_elapsed / _playDuration);
                    return;
                }

                // The duration check keeps a zero-length loop from taking a float modulo by zero,
                // which would give NaN, so such a loop finishes instead; a looping run never
                // reaches Finish from here, so only Complete ends it with callbacks.
                if (_loop && _playDuration > 0f)
                {
                    // The overshoot is kept: elapsed 2.3 of 2 becomes 0.3 and applies t = 0.15.
                    _elapsed %= _playDuration;
                    Apply(_elapsed / _playDuration);
                    return;
                }

                Finish();
            }

            private void Finish()
            {
                // The interval is cancelled before the callbacks run, so a callback that calls
                // Play on this player gets a new interval that nothing here cancels afterwards.
                Timer.CancelInterval(ref _timerId);
                // This snaps to the exact end value, since the last tick usually overshoots the
                // duration.
                Apply(1f);
                _done?.Invoke();
                // The chained player starts with its own stored duration, with no loop and no
                // inversion.
                _next?.Play();
            }

            /// <summary>
            /// Stops without the completion callbacks; revert puts back the start value.
            /// </summary>
            public void Interrupt(bool revert = false)
            {
                if (!IsPlaying) return;

                Timer.CancelInterval(ref _timerId);
                if (revert)
                {
                    // This is the start of the current run, which is curve(1) when the run was
                    // played inverse.
                    Apply(0f);
                }
            }

            public void Complete()
            {
                // The guard keeps Complete from firing the callbacks and the chained player for a
                // tween that was never started.
                if (!IsPlaying) return;

                Finish();
            }
        }
    }
}
