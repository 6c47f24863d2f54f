/*
 * Base lifecycle for a pooled monster feature. Initial binds the monster and skill data, marks the
 * feature enabled, installs the trigger rule with a cached action, then calls OnInitial and
 * OnEnable. Release uninstalls the rule, calls OnDisable and OnRelease, then clears both
 * references. Trigger events reach OnTrigger only while enabled. SetEnable calls OnEnable or
 * OnDisable only when the state actually changes.
 */
using System;
using ImmortalSword.XLua.Data;

namespace ImmortalSword.Battle.Enemy.Feature
{
    public class MonsterFeature
    {
        private readonly Action _triggerAction;
        private bool _enabled;
        protected MonsterFeature()
        {
            _triggerAction = Trigger;
        }

        /// <summary>
        /// Valid only while Data is set, between Initial and Release.
        /// </summary>
        public FeatureType Type => (FeatureType)Data.state_1;
        /// <summary>
        /// Null means no trigger; the ?. calls then skip install and uninstall.
        /// </summary>
        protected virtual ITriggerRule TriggerRule => null;

        public MonsterUnit MonsterUnit { get; private set; }
        protected SkillData Data { get; private set; }

        public void Initial(MonsterUnit monster, SkillData data)
        {
            MonsterUnit = monster;
            Data = data;
            _enabled = true;
            TriggerRule?.Install(MonsterUnit, _triggerAction);
            OnInitial();
            OnEnable();
        }

        protected virtual void OnInitial()
        {
        }

        public void Release()
        {
            // Runs before MonsterUnit is cleared, since the rule receives it.
            TriggerRule?.Uninstall(MonsterUnit, _triggerAction);
            OnDisable();
            OnRelease();
            MonsterUnit = null;
            Data = null;
        }

        protected virtual void OnRelease()
        {
        }

        private void Trigger()
        {
            if (!_enabled)
            {
                return;
            }

            OnTrigger();
        }

        protected virtual void OnTrigger()
        {
        }

        public void SetEnable(bool enable)
        {
            if (enable == _enabled)
            {
                return;
            }

            _enabled = enable;
            if (_enabled)
            {
                OnEnable();
                return;
            }

            OnDisable();
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }
    }
}
