using System.Collections.Generic;
using ImmortalSword.Battle;
using ImmortalSword.Battle.Enemy.Feature;
using ImmortalSword.Data;
using SelmeTix.Algorithm;

namespace ImmortalSword.Battle.Enemy.Feature
{
    public class FeatureFactory
    {
        private readonly Dictionary<int, IGenericPool<MonsterFeature>> _poolMap;
        private readonly System.Action<MonsterFeature> _actRecycle;

        public FeatureFactory()
        {
            _actRecycle = Recycle;
            // Keys are state_1 values, the same number MonsterFeature.Type returns. Recycle relies
            // on that match.
            _poolMap = new Dictionary<int, IGenericPool<MonsterFeature>>
            {
                { 21, new GenericPool<AlphaFeature, MonsterFeature>() },
                { 24, new GenericPool<DefenseFeature, MonsterFeature>() },
                { 17, new GenericPool<DevourFeature, MonsterFeature>() },
                { 19, new GenericPool<DivisionFeature, MonsterFeature>() },
                { 22, new GenericPool<RecoveryFeature, MonsterFeature>() },
                { 20, new GenericPool<RotateFeature, MonsterFeature>() },
                { 15, new GenericPool<TreatFeature, MonsterFeature>() },
                { 23, new GenericPool<CriticalHitFeature, MonsterFeature>() },
                { 18, new GenericPool<FastMoveFeature, MonsterFeature>() },
                { 16, new GenericPool<StateSwitchFeature, MonsterFeature>() },
                { 25, new GenericPool<BurstFeature, MonsterFeature>() },
                { 26, new GenericPool<CycloneFeature, MonsterFeature>() },
            };
        }

        public MonsterFeature Create(MonsterUnit monster, uint featureId)
        {
            var data = Repository.Skill.Get(featureId);
            var type = data.state_1;
            // An unknown type returns null, and callers must handle it.
            var feature = _poolMap.TryGetValue(type, out var pool) ? pool.Get() : default;
            feature?.Initial(monster, data);
            return feature;
        }

        public void Recycle(MonsterFeature feature)
        {
            // Type reads Data.state_1, so it must be read before Release sets Data to null.
            int index = (int)feature.Type;
            if (_poolMap.TryGetValue(index, out var pool))
            {
                pool.Recycle(feature);
            }

            // Release runs even when no pool matches, so triggers are still uninstalled and
            // OnDisable still runs.
            feature.Release();
        }
    }
}
