using System.Collections.Generic;
using ImmortalSword.Battle.Enemy.Prop;
using ImmortalSword.Data;
using SelmeTix.Algorithm;

namespace ImmortalSword.Battle.Enemy.Prop
{
    public class PropFactory
    {
        private readonly Dictionary<int, IGenericPool<BasicProp>> _poolMap;

        public PropFactory()
        {
            // Keys are the skill data's state_1 values. A type without an entry yields no prop.
            // Recycle looks pools up by PropType, so those values must equal these keys.
            _poolMap = new Dictionary<int, IGenericPool<BasicProp>>
            {
                { 10, new GenericPool<LineHitProp, BasicProp>() },
                { 11, new GenericPool<ColumnHitProp, BasicProp>() },
                { 12, new GenericPool<RandomReflectProp, BasicProp>() },
                { 13, new GenericPool<SplitProp, BasicProp>() },
                { 14, new GenericPool<DevourProp, BasicProp>() },
                { 27, new GenericPool<AddProp, BasicProp>() },
                { 31, new GenericPool<LightningProp, BasicProp>() },
                { 33, new GenericPool<FireProp, BasicProp>() },
                { 32, new GenericPool<TornadoProp, BasicProp>() },
                { 36, new GenericPool<MirrorProp, BasicProp>() },
                { 28, new GenericPool<ReinforceProp, BasicProp>() },
            };
        }

        public BasicProp Create(PropUnit unit, uint id)
        {
            var data = Repository.Skill.Get(id);
            var type = data.state_1;
            // An unknown type returns null, and callers must handle it.
            var prop = _poolMap.TryGetValue(type, out var pool) ? pool.Get() : default;
            prop?.Initial(unit, data);
            return prop;
        }

        public void Recycle(ref BasicProp prop)
        {
            var index = (int)prop.PropType;
            if (_poolMap.TryGetValue(index, out var pool))
            {
                pool.Recycle(prop);
            }

            // Release runs even when no pool matches the type, so the prop is always torn down.
            prop.Release();
            // Clears the caller's reference so the recycled instance is not used through it again.
            prop = default;
        }
    }
}
