/*
 * Tween player contract: Then chains another player or an Action, the Play overloads start
 * playback with optional fps, loop, inverse flag and duration, and each returns an ITweenPlayer so
 * calls can be chained.
 */
using System;

namespace SelmeTix.Tween {
    public interface ITweenPlayer {
        bool IsPlaying { get; }

        ITweenPlayer Then(ITweenPlayer next);

        ITweenPlayer Then(Action done);

        ITweenPlayer Play();

        ITweenPlayer Play(float fps);

        ITweenPlayer Play(bool loop);

        ITweenPlayer Play(float fps, bool loop);

        ITweenPlayer Play(bool loop, float duration);

        ITweenPlayer Play(float fps, bool loop, float duration);

        ITweenPlayer Play(float fps, bool loop, bool inverse, float duration);

        ITweenPlayer Play(bool loop, bool inverse, float duration);

        ITweenPlayer Play(bool loop, bool inverse);

        void Interrupt(bool revert = false);

        void Complete();
    }
}
