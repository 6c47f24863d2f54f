/*
 * Hands out buff instances from pools keyed by the int value of BuffType and initialises each one
 * with its rounds and arguments. Recycle returns a buff to the pool of its type and then calls
 * Release on it.
 */
using System.Collections.Generic;
using SelmeTix.Algorithm;

namespace ImmortalSword.Battle.Buff
{
    /// <summary>
    /// One pool per buff type. Get throws for any type not listed here.
    /// </summary>
    public class BuffFactory
    {
        private readonly Dictionary<int, IGenericPool<BasicBuff>> _poolMap;

        public BuffFactory()
        {
            _poolMap = new Dictionary<int, IGenericPool<BasicBuff>>()
            {
                {(int)BuffType.Alpha, new GenericPool<AlphaBuff,BasicBuff>()},
                {(int)BuffType.Burn, new GenericPool<BurnBuff,BasicBuff>()},
                {(int)BuffType.Freeze, new GenericPool<FreezeBuff,BasicBuff>()},
                {(int)BuffType.Seal, new GenericPool<SealBuff,BasicBuff>()},
                {(int)BuffType.Reinforce, new GenericPool<ReinforceBuff,BasicBuff>()},
                {(int)BuffType.Shield, new GenericPool<ShieldBuff,BasicBuff>()},
                {(int)BuffType.Iron, new GenericPool<IronBuff,BasicBuff>()},
                {(int)BuffType.Cyclone, new GenericPool<CycloneBuff,BasicBuff>()}
            };
        }

        public BasicBuff Get(BuffType type, int rounds, int arg0, int arg1)
        {
            if (!_poolMap.TryGetValue((int) type, out var pool))
            {
                throw new System.Exception($"Buff {type} does not define object pool");
            }
            var buff = pool.Get();
            // Initial runs on every Get, so a reused instance has its rounds and arguments reset.
            // Group is not reset here, so the caller must set it.
            buff.Initial(rounds, arg0, arg1);
            return buff;
        }

        public void Recycle(BasicBuff buff)
        {
            var type = (int) buff.Type;
            // A buff whose type has no pool is not pooled, but Release still runs on it.
            if (_poolMap.TryGetValue(type, out var pool))
            {
                pool.Recycle(buff);
            }
            buff.Release();
        }
    }
}
