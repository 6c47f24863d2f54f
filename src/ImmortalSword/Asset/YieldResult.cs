using UnityEngine;

namespace ImmortalSword.Asset
{
    /// <summary>
    /// The result of an asset load: a coroutine yields on it until the load is done, then reads
    /// Value. One result may serve several loads in a row; each load starts it over.
    /// </summary>
    public class YieldResult<T> : CustomYieldInstruction
    {
        private bool _done;

        /// <summary>
        /// Null while loading, and after the load when the asset was not found.
        /// </summary>
        public T Value { get; private set; }

        public override bool keepWaiting => !_done;

        internal void Begin()
        {
            _done = false;
            Value = default;
        }

        internal void Complete(T value)
        {
            Value = value;
            _done = true;
        }
    }
}
