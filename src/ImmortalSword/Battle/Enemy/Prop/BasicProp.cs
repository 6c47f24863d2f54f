/*
 * Base for prop behaviours owned by a PropUnit. Initial binds the unit and skill data, then runs
 * the OnInitial hook. Release unbinds the unit, then runs OnRelease. Trigger runs the subclass
 * effect, and the prop type comes from the data's state_1.
 */
using ImmortalSword.Battle.Player;
using ImmortalSword.XLua.Data;

namespace ImmortalSword.Battle.Enemy.Prop
{
    public abstract class BasicProp
    {
        public PropUnit Unit { get; private set; }
        public SkillData Data { get; private set; }
        public PropType PropType => (PropType) Data.state_1;
        public virtual int IconIndex => 0;
        protected abstract bool DelayRemove { get; }
        
        public void Initial(PropUnit unit, SkillData data)
        {
            Unit = unit;
            Data = data;
            OnInitial();
        }
        
        public void Release()
        {
            Unit = null;
            OnRelease();
        }

        protected virtual void OnInitial() {}

        protected virtual void OnRelease() {}

        /// <summary>
        /// The returned DelayRemove becomes PropUnit's alive flag: false kills the unit on this
        /// hit, true keeps it and registers delayed death.
        /// </summary>
        public bool Trigger(Sword sword)
        {
            OnTrigger(sword);
            return DelayRemove;
        }

        protected abstract void OnTrigger(Sword sword);
    }
}
