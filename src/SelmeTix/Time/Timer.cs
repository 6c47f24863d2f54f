/*
 * Runs timeouts and intervals from Update on a global MonoBehaviour, storing each Request by value
 * in a FastLink keyed by a numeric id. New requests go to the head, cancelling only flags a
 * request, and Update advances, fires and removes flagged requests in one pass. Requests are
 * changed in place through ref node.Value, because a copy would lose the change.
 */
using System;
using System.Collections;
using UnityEngine;
using SelmeTix.Unity;
using SelmeTix.Algorithm;

namespace SelmeTix.Time
{
    public class Timer : StaticBehaviour<Timer>
    {
        private readonly FastLink<uint, Request> _timerLink = new FastLink<uint, Request>();

        /// <summary>
        /// Starts at 1, so 0, which the Cancel methods write back, never names a live request.
        /// </summary>
        private uint _nextId = 1;
        private float _deltaTime;
        private float _unscaledDeltaTime;

        public static uint SetTimeout(float timeout, Action action, bool unscaled = false)
        {
            return Inst.SetTimeoutInternal(timeout, action, unscaled);
        }

        public static uint SetInterval(float interval, Action action, bool unscaled = false)
        {
            return Inst.SetIntervalInternal(interval, action, unscaled);
        }

        public static uint SetInterval(float interval, Action<float> update, bool unscaled = false)
        {
            return Inst.SetIntervalInternal(interval, update, unscaled);
        }

        public static void ResetTimeout(uint id, float timeout)
        {
            Inst.ResetInternal(id, timeout);
        }

        public static void ResetInterval(uint id, float interval)
        {
            Inst.ResetInternal(id, interval);
        }

        public static void CancelTimeout(ref uint id)
        {
            Inst.CancelInternal(id);
            id = 0;
        }

        public static void CancelInterval(ref uint id)
        {
            Inst.CancelInternal(id);
            id = 0;
        }

        public static Coroutine SetCoroutine(IEnumerator routine)
        {
            return Inst.StartCoroutine(routine);
        }

        public static void CancelCoroutine(Coroutine routine)
        {
            Inst.StopCoroutine(routine);
        }

        private uint SetTimeoutInternal(float timeout, Action action, bool unscaled)
        {
            var id = _nextId++;

            var request = new Request(action, timeout, false, unscaled);
            // AddFirst places it after the current tail and makes it the head, so an Update walk
            // already in progress ends before it; it first ticks on the next frame.
            _timerLink.AddFirst(id, ref request);

            return id;
        }

        private uint SetIntervalInternal(float interval, Action action, bool unscaled)
        {
            var id = _nextId++;

            var request = new Request(action, interval, true, unscaled);
            _timerLink.AddFirst(id, ref request);

            return id;
        }

        private uint SetIntervalInternal(float interval, Action<float> update, bool unscaled)
        {
            var id = _nextId++;

            var request = new Request(update, interval, true, unscaled);
            _timerLink.AddFirst(id, ref request);

            return id;
        }

        private void ResetInternal(uint id, float interval)
        {
            var node = _timerLink.Get(id);
            if (node == null) return;

            ref var request = ref node.Value;
            // Restarts the count from zero with the new length; a request already flagged finished
            // stays flagged.
            request.Interval = interval;
            request.Elapse = 0f;
        }

        private void CancelInternal(uint id)
        {
            var node = _timerLink.Get(id);
            if (node == null) return;

            ref var request = ref node.Value;
            // Only flagged; Update removes it on its next pass, which also covers a request
            // cancelling itself from its own callback.
            request.IsFinished = true;
        }

        private void Update()
        {
            _deltaTime = UnityEngine.Time.deltaTime;
            _unscaledDeltaTime = UnityEngine.Time.unscaledDeltaTime;

            var node = _timerLink.First;
            while (node != null)
            {
                var current = node;
                ref var request = ref current.Value;

                if (!request.IsFinished)
                {
                    UpdateRequest(ref request);
                }

                // Next is read before Remove, because Release clears the removed node's links.
                node = node.Next;
                if (request.IsFinished)
                {
                    _timerLink.Remove(ref current);
                }
            }
        }

        private void UpdateRequest(ref Request request)
        {
            // Unscaled requests use unscaledDeltaTime, so they keep running while Time.timeScale
            // is 0.
            request.Elapse += request.IsUnscaled ? _unscaledDeltaTime : _deltaTime;
            // A timeout of 0 or less fires on the first Update after it is set.
            if (request.Elapse < request.Interval) return;

            if (request.Action != null)
            {
                InvokeAction(ref request);
            }
            else
            {
                InvokeUpdate(ref request);
            }

            // A loop request that its callback cancelled is still removed, because IsFinished
            // stays true.
            if (!request.IsLoop)
            {
                request.IsFinished = true;
            }
        }

        private void InvokeAction(ref Request request)
        {
            try
            {
                request.Action();
                // Keeps the overshoot: interval 1 with frames of 0.6 fires at 1.2 and keeps 0.2;
                // after a 3.5 second frame it keeps 2.5 and fires on each following frame until
                // below 1.
                request.Elapse -= request.Interval;
            }
            catch (Exception error)
            {
                // Elapse is not reduced here, so a looping request fires again on the next frame.
                Debug.LogError(error.StackTrace);
            }
        }

        private void InvokeUpdate(ref Request request)
        {
            try
            {
                // Receives the whole time since its last call and restarts from zero, e.g.
                // interval 0 calls it every frame with that frame's delta.
                request.Update(request.Elapse);
                request.Elapse = 0f;
            }
            catch (Exception error)
            {
                Debug.LogError(error.StackTrace);
            }
        }

        /// <summary>
        /// Either Action or Update is set; UpdateRequest calls Action when present and Update
        /// otherwise.
        /// </summary>
        private struct Request
        {
            public Action Action;
            public Action<float> Update;
            public float Interval;
            public float Elapse;
            public bool IsLoop;
            public bool IsUnscaled;
            public bool IsFinished;

            public Request(Action action, float interval, bool isLoop, bool isUnscaled)
            {
                Action = action;
                Update = null;
                Interval = interval;
                Elapse = 0;
                IsLoop = isLoop;
                IsUnscaled = isUnscaled;
                IsFinished = false;
            }

            public Request(Action<float> update, float interval, bool isLoop, bool isUnscaled)
            {
                Action = null;
                Update = update;
                Interval = interval;
                Elapse = 0;
                IsLoop = isLoop;
                IsUnscaled = isUnscaled;
                IsFinished = false;
            }
        }
    }
}
