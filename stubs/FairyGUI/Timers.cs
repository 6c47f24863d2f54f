// Stand-in for FairyGUI's Timers (this machine has no Unity UI): callbacks run once a frame, in the update
// of the "Stage" object that the UI keeps across scene loads (made when first needed, as FairyGUI makes it).
using System.Collections.Generic;
using UnityEngine;

namespace FairyGUI
{
    public delegate void TimerCallback(object param);

    public class Timers
    {
        private readonly List<TimerCallback> _updates = new List<TimerCallback>();
        private GameObject _engine;

        public static Timers inst { get; } = new Timers();

        /// <summary>Calls the callback every frame from now on (once, however often it is added).</summary>
        public void AddUpdate(TimerCallback callback)
        {
            if (!_engine)
            {
                // A new run of the player (the engine was destroyed with everything) starts without the old callbacks.
                _updates.Clear();
                _engine = new GameObject("Stage");
                Object.DontDestroyOnLoad(_engine);
                _engine.AddComponent<StageEngine>();
            }

            if (!_updates.Contains(callback)) _updates.Add(callback);
        }

        public void Remove(TimerCallback callback) => _updates.Remove(callback);

        internal void Update()
        {
            foreach (var callback in _updates.ToArray())
            {
                if (_updates.Contains(callback)) callback(null);
            }
        }
    }

    internal class StageEngine : MonoBehaviour
    {
        private void Update() => Timers.inst.Update();
    }
}
