/*
 * Base class for pooled buffs. Initial sets the round count and hands the two arguments to the
 * subclass, Enable and Disable apply and undo the effect on a target, and Trigger runs the
 * per-round effect before counting a round down. Release runs the subclass's cleanup when the
 * factory recycles the buff.
 */
namespace ImmortalSword.Battle.Buff
{
    public abstract class BasicBuff
    {
        private int _rounds;
        public abstract BuffType Type { get; }
        /// <summary>
        /// A buff created with 0 rounds is dead at once. A negative count is never decremented, so
        /// that buff stays alive until something removes it.
        /// </summary>
        public bool Alive => _rounds != 0;
        public int Group { get; set; }
        
        public void Initial(int rounds, int arg0, int arg1)
        {
            _rounds = rounds;
            OnInitial(arg0, arg1);
        }

        public void Release()
        {
            OnRelease();
        }
        protected virtual void OnInitial(int arg0, int arg1)
        {
        }
        protected virtual void OnRelease()
        {
        }
        
        public void Enable(IBuffTarget target)
        {
            OnEnable(target);
        }

        public void Disable(IBuffTarget target)
        {
            OnDisable(target);
        }
        
        protected abstract void OnEnable(IBuffTarget target);
        protected abstract void OnDisable(IBuffTarget target);
 
        public void Trigger(IBuffTarget target)
        {
            OnTrigger(target);
            // The effect fires before the count drops. A 2-round buff therefore fires twice (2 to
            // 1, then 1 to 0) and only then reports that it is not alive.
            if (_rounds > 0)
            {
                _rounds--;
            }
        }

        protected virtual void OnTrigger(IBuffTarget target)
        {
        }

        /// <summary>
        /// Only Group and the round count are copied, so subclasses that keep extra state must
        /// override this.
        /// </summary>
        public virtual void CopyTo(BasicBuff other)
        {
            other.Group = Group;
            other._rounds = _rounds;
        }
    }
}
