/*
 * On enable, the feature looks for a nearby monster to heal and draws a treat line to it. On each
 * round trigger it heals that target, shows the amount and plays an effect and a sound. When the
 * target dies it looks for a new one, and each added unit prompts a retry while no target is held.
 * Disable unsubscribes everything and drops the target.
 */
using ImmortalSword.Battle.Config;
using ImmortalSword.Battle.Damage;
using System.Collections.Generic;
using UnityEngine;

namespace ImmortalSword.Battle.Enemy.Feature
{
    /// <summary>
    /// 治疗现象：敌人存在一个被连线的目标时，周期性治疗目标。
    /// </summary>
    public class TreatFeature : MonsterFeature
    {
        private MonsterUnit targetUnit;
        private uint effectId;
        /// <summary>
        /// One stored delegate is used for both subscribing to and unsubscribing from the target's
        /// OnDead.
        /// </summary>
        private readonly System.Action<Unit> _onTargetDead;
        
        protected override ITriggerRule TriggerRule => PresetTrigger.RoundTrigger;

        public TreatFeature()
        {
            this._onTargetDead = this.OnTargetDead;
        }

        public void SpecialTrigger()
        {
            // Only one target is held at a time, so a bound feature ignores new units.
            if (this.targetUnit != null)
            {
                return;
            }
            // With a zero direction and zero distance, the cast finds every collider within 1.2
            // times the monster's size.
            var hits = Physics2D.CircleCastAll(this.MonsterUnit.transform.position, this.MonsterUnit.Size * 1.2f, Vector2.zero, 0f);
            Unit unit = null;
            List<Collider2D> candidates = new List<Collider2D>();
            for (int i = 0; i < hits.Length; i++)
            {
                unit = BattleSystem.MonsterLegion.GetUnit(hits[i].collider);
                // The monster's own collider, units that are not monsters, and FastMove monsters
                // are all skipped.
                if (hits[i].collider != this.MonsterUnit.Collider && unit is MonsterUnit monster  && monster.FeatureType != FeatureType.FastMove  )
                {
                    candidates.Add(hits[i].collider);
                }
            }
            if(candidates.Count == 0)
            {
                return;
            }
            // The integer Random.Range excludes its upper bound, so the index lies in [0, Count).
            var collider = candidates[UnityEngine.Random.Range(0, candidates.Count)];
            this.targetUnit = (MonsterUnit)BattleSystem.MonsterLegion.GetUnit(collider);
            this.effectId = Game.EffectPlayer.PlayTreatLine(this.MonsterUnit.transform,   this.targetUnit.Position);
            this.targetUnit.OnDead += this._onTargetDead;
        }

        private void OnTargetDead(Unit unit)
        {
            this.RemoveTarget();
            // RemoveTarget must clear targetUnit first, or SpecialTrigger would return at once
            // without looking for a new target.
            this.SpecialTrigger();
        }

        private void RemoveTarget()
        {
            if(this.effectId != 0)
            {
                SelmeTix.Media.Effect.Stop(this.effectId);
                this.effectId = 0;
            }
            if (this.targetUnit != null)
            {
                this.targetUnit.OnDead -= this._onTargetDead;
                this.targetUnit = null;
            }
        }

        protected override void OnEnable()
        {
            // Each unit added to the legion triggers a retry, which only acts while no target is
            // held.
            BattleSystem.MonsterLegion.OnAddUnit += this.SpecialTrigger;
            this.SpecialTrigger();
        }
        protected override void OnDisable()
        {
            BattleSystem.MonsterLegion.OnAddUnit -= this.SpecialTrigger;
            this.RemoveTarget();
        }
        protected override void OnTrigger()
        {
            if (this.targetUnit != null)
            {
                // For example, MaxHp 500 at value_1 15 heals 75. CeilToInt rounds up, so MaxHp 10
                // at 5 gives 0.5, which becomes 1.
                int value = Mathf.CeilToInt(this.targetUnit.MaxHp * this.Data.value_1 / 100f);
                // The number shown is whatever AddHp returns, not the amount requested.
                value = this.targetUnit.AddHp(value);
                BattleSystem.DamageFactory.Display(NumberType.Treat, value, this.targetUnit.Position);

                Game.EffectPlayer.PlayFeatureTrigger(this.Type,this.targetUnit.transform , Vector3.zero,Quaternion.LookRotation(this.targetUnit.transform.InverseTransformDirection(Vector3.back)),0);
                Game.AudioPlayer.PlaySound(80);
            }
        }
    }
}
