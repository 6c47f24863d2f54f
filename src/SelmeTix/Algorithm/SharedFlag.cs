/*
 * Tracks a set of distinct users. It raises the change callback with true only when the set goes
 * from empty to one user, and with false only when it goes from one user to empty.
 */
using System;
using System.Collections.Generic;

namespace SelmeTix.Algorithm
{
    /// <summary>
    ///  多用户共享标记：第一个用户标记时通知开启，最后一个用户取消标记时通知关闭
    /// </summary>
    public class SharedFlag
    {
        private readonly HashSet<object> _userSet;

        private readonly Action<bool> _onChanged;

        public SharedFlag(Action<bool> onChanged)
        {
            this._onChanged = onChanged;
            this._userSet = new HashSet<object>();
        }

        public void Mark(object user)
        {
            if (user == null)
            {
                return;
            }

            // Marking the same user twice is ignored. A mark gives true, then B mark does nothing,
            // A unmark does nothing, and B unmark gives false.
            if (!this._userSet.Add(user))
            {
                return;
            }

            if (this._userSet.Count != 1)
            {
                return;
            }

            this._onChanged?.Invoke(true);
        }

        public void Unmark(object user)
        {
            if (user == null)
            {
                return;
            }

            if (!this._userSet.Remove(user))
            {
                return;
            }

            if (this._userSet.Count != 0)
            {
                return;
            }

            this._onChanged?.Invoke(false);
        }
    }
}
