/*
 * Builds monster features from skill ids with one object pool per feature type. Create reads the
 * skill record, picks the pool keyed by its state_1 field and initialises the pooled feature for
 * the monster; a type with no pool yields null. Recycle hands the feature back to its pool and
 * then releases it.
 */
using System.Collections.Generic;
using ImmortalSword.Data;
using SelmeTix.Algorithm;

namespace ImmortalSword.Battle.Enemy.Feature
{
    public class FeatureFactory
    {
        /// <summary>
        /// Keyed by the integer value of FeatureType, compared against state_1 from skill data.
        /// </summary>
        private readonly Dictionary<int, IGenericPool<MonsterFeature>> _poolMap;
        private readonly System.Action<MonsterFeature> _actRecycle;

        public FeatureFactory()
        {
            _actRecycle = Recycle;
            _poolMap = new Dictionary<int, IGenericPool<MonsterFeature>>
            {
                { (int)FeatureType.Alpha, new GenericPool<AlphaFeature, MonsterFeature>() },
                { (int)FeatureType.Defense, new GenericPool<DefenseFeature, MonsterFeature>() },
                { (int)FeatureType.Devour, new GenericPool<DevourFeature, MonsterFeature>() },
                { (int)FeatureType.Division, new GenericPool<DivisionFeature, MonsterFeature>() },
                { (int)FeatureType.Recovery, new GenericPool<RecoveryFeature, MonsterFeature>() },
                { (int)FeatureType.Rotate, new GenericPool<RotateFeature, MonsterFeature>() },
                { (int)FeatureType.Treat, new GenericPool<TreatFeature, MonsterFeature>() },
                { (int)FeatureType.CriticalHit, new GenericPool<CriticalHitFeature, MonsterFeature>() },
                { (int)FeatureType.FastMove, new GenericPool<FastMoveFeature, MonsterFeature>() },
                { (int)FeatureType.StateSwitch, new GenericPool<StateSwitchFeature, MonsterFeature>() },
                { (int)FeatureType.Burst, new GenericPool<BurstFeature, MonsterFeature>() },
                { (int)FeatureType.Cyclone, new GenericPool<CycloneFeature, MonsterFeature>() },
            };
        }

        public MonsterFeature Create(MonsterUnit monster, uint featureId)
        {
            var data = Repository.Skill.Get(featureId);
            var type = data.state_1;
            // Unmapped types return null, and Initial is not called.
            var feature = _poolMap.TryGetValue(type, out var pool) ? pool.Get() : default;
            feature?.Initial(monster, data);
            return feature;
        }

        public void Recycle(MonsterFeature feature)
        {
            // Type reads Data, which Release clears, so it is read first.
            int index = (int)feature.Type;
            if (_poolMap.TryGetValue(index, out var pool))
            {
                pool.Recycle(feature);
            }

            // Release runs even when no pool matched the type.
            feature.Release();
        }
    }
}
