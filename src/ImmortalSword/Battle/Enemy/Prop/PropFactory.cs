/*
 * Builds props from skill ids with one pool per prop type. Create reads the skill record, takes an
 * instance from the pool keyed by state_1 and initialises it for the unit; an unknown type yields
 * null. Recycle returns the prop to its pool, releases it and clears the caller's reference.
 */
using System.Collections.Generic;
using ImmortalSword.Data;
using SelmeTix.Algorithm;

namespace ImmortalSword.Battle.Enemy.Prop
{
    public class PropFactory
    {
        private readonly Dictionary<int, IGenericPool<BasicProp>> _poolMap;

        public PropFactory()
        {
            _poolMap = new Dictionary<int, IGenericPool<BasicProp>>
            {
                { (int)PropType.LineHit, new GenericPool<LineHitProp, BasicProp>() },
                { (int)PropType.ColumnHit, new GenericPool<ColumnHitProp, BasicProp>() },
                { (int)PropType.RandomReflect, new GenericPool<RandomReflectProp, BasicProp>() },
                { (int)PropType.Split, new GenericPool<SplitProp, BasicProp>() },
                { (int)PropType.Devour, new GenericPool<DevourProp, BasicProp>() },
                { (int)PropType.Add, new GenericPool<AddProp, BasicProp>() },
                { (int)PropType.Lightning, new GenericPool<LightningProp, BasicProp>() },
                { (int)PropType.Fire, new GenericPool<FireProp, BasicProp>() },
                { (int)PropType.Tornado, new GenericPool<TornadoProp, BasicProp>() },
                { (int)PropType.Mirror, new GenericPool<MirrorProp, BasicProp>() },
                { (int)PropType.Reinforce, new GenericPool<ReinforceProp, BasicProp>() },
            };
        }

        public BasicProp Create(PropUnit unit, uint id)
        {
            var data = Repository.Skill.Get(id);
            var type = data.state_1;
            // No Initial call is made when the type has no pool.
            var prop = _poolMap.TryGetValue(type, out var pool) ? pool.Get() : default;
            prop?.Initial(unit, data);
            return prop;
        }

        public void Recycle(ref BasicProp prop)
        {
            // Read before Release runs on the prop.
            var index = (int)prop.PropType;
            if (_poolMap.TryGetValue(index, out var pool))
            {
                pool.Recycle(prop);
            }

            prop.Release();
            // The caller's variable becomes null, so the pooled instance is not reached through it
            // again.
            prop = default;
        }
    }
}
