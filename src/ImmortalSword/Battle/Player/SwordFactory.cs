/*
 * Supplies the player's swords from pools: one basic pool for the phase's default model and one
 * pool per unlocked extra sword. Start fetches Lua functions for player and sword data and
 * deactivates the object. Initial starts LoadSwords, which loads any missing prefab, refreshes
 * damage values, fills the slot table and then sets the _initialized flag that WaitInitialComplete
 * polls. Get and Recycle route by the index stored in Sword.Id: indexes below the extra count use
 * extra slots and the rest share the basic pool. The extra count must therefore be the same
 * between a Get and its Recycle.
 */
using ImmortalSword.Asset;
using ImmortalSword.XLua;
using System;
using System.Collections;
using System.Collections.Generic;
using SelmeTix.Time;
using SelmeTix.Unity;
using UnityEngine;

namespace ImmortalSword.Battle.Player
{
    public class SwordFactory : MonoBehaviour
    {
        /// <summary>
        /// A struct, so changes made to a copy read from the dictionary must be written back.
        /// </summary>
        private struct SwordCache
        {
            public PrefabPool<Sword> Pool;
            public int Damage;

            public SwordCache(PrefabPool<Sword> pool, int damage)
            {
                Pool = pool;
                Damage = damage;
            }
        }

        private const int MaxSwordType = 12;
        private const int PoolMaxSize = 64;

        private Transform _trans;
        /// <summary>
        /// Pools are keyed by sword id and kept across reloads, so a sword that was unlocked
        /// earlier is not loaded again.
        /// </summary>
        private Dictionary<int, SwordCache> _extraCacheMap;
        /// <summary>
        /// Sword id for each extra slot index. Only the first _extraSwordNumber entries are
        /// current.
        /// </summary>
        private int[] _extraSlots;
        private int _extraSwordNumber;

        private PrefabPool<Sword> _basicPool;
        private string _basicModel;
        private int _basicSwordNumber;
        private int _basicSwordDamage;

        private bool _initialized;

        private Func<int> _countSwords;
        private GetPlayerInfo _getPlayerInfo;
        private GetSwordInfo _getSwordInfo;
        private GetSwordSkill _getSwordSkill;

        public int SwordCount => _basicSwordNumber + _extraSwordNumber;

        private void Start()
        {
            _trans = transform;

            _countSwords = LuaHelper.GetInPath<Func<int>>("CSharpProxy.DataProxy.CountUnlockedSwords");
            _getPlayerInfo = LuaHelper.GetInPath<GetPlayerInfo>("CSharpProxy.DataProxy.GetPhaseInfo");
            _getSwordInfo = LuaHelper.GetInPath<GetSwordInfo>("CSharpProxy.DataProxy.GetUnlockedSword");
            _getSwordSkill = LuaHelper.GetInPath<GetSwordSkill>("CSharpProxy.DataProxy.GetUnlockedSwordSkill");

            _extraCacheMap = new Dictionary<int, SwordCache>();
            _extraSlots = new int[MaxSwordType];
            _basicModel = string.Empty;
            _initialized = false;
            gameObject.SetActive(false);
        }

        public void Initial()
        {
            Timer.SetCoroutine(LoadSwords());
        }

        private IEnumerator LoadSwords()
        {
            // Cleared first so WaitInitialComplete also blocks while a reload is running.
            _initialized = false;

            var result = new YieldResult<Sword>();
            _getPlayerInfo(out var model, out _basicSwordNumber, out _basicSwordDamage);
            // The basic prefab is loaded on the first run and again only when the model name
            // changes; otherwise the existing pool is kept.
            if (_basicPool == null)
            {
                yield return Loader.LoadSword(model, result);
                _basicPool = new PrefabPool<Sword>(_trans, result.Value, PoolMaxSize);
                _basicModel = model;
            }
            else if (model != _basicModel)
            {
                yield return Loader.LoadSword(model, result);
                _basicPool = new PrefabPool<Sword>(_trans, result.Value, PoolMaxSize);
                _basicModel = model;
            }

            _extraSwordNumber = _countSwords();
            for (var i = 0; i < _extraSwordNumber; ++i)
            {
                // Lua takes 1-based positions, so slot i asks for position i + 1.
                _getSwordInfo(i + 1, out var swordId, out var extraModel, out var damage);

                if (!_extraCacheMap.TryGetValue(swordId, out var cache))
                {
                    yield return Loader.LoadSword(extraModel, result);
                    var pool = new PrefabPool<Sword>(_trans, result.Value, PoolMaxSize);
                    cache = new SwordCache(pool, damage);
                    _extraCacheMap.Add(swordId, cache);
                }

                // Damage is refreshed even for cached pools, and the copy is stored back because
                // SwordCache is a struct.
                cache.Damage = damage;
                _extraCacheMap[swordId] = cache;
                _extraSlots[i] = swordId;
            }

            _initialized = true;
        }

        public IEnumerator WaitInitialComplete()
        {
            // Yields null between checks until LoadSwords sets the flag.
            while (!_initialized)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Example: an extra sword with damage 33 and a damageRatio of 0.5 gives 16.5, which the
        /// int cast truncates to 16. The index is stored in sword.Id so Recycle can find the right
        /// pool again.
        /// </summary>
        public Sword Get(int index, Transform parent, Vector3 pos, float damageRatio = 1f)
        {
            Sword sword;
            if (index < _extraSwordNumber)
            {
                var swordId = _extraSlots[index];
                _extraCacheMap.TryGetValue(swordId, out var cache);
                sword = cache.Pool.Get(parent, pos);
                sword.InitDamage((int)(cache.Damage * damageRatio));
            }
            else
            {
                sword = _basicPool.Get(parent, pos);
                sword.InitDamage((int)(_basicSwordDamage * damageRatio));
            }

            sword.Id = index;
            return sword;
        }

        public bool TryGetSkillId(out uint skill, out int swordIdx)
        {
            // A skill id of 0 means no skill. swordIdx stays 0 when no slot matches. Slots past the
            // unlocked count keep stale ids from an earlier load, so they are not read.
            _getSwordSkill(out skill, out var swordId, out _);
            swordIdx = 0;
            for (var i = 0; i < _extraSwordNumber; ++i)
            {
                // There is no break, so if two slots held the same id, the later index would be
                // kept.
                if (swordId == _extraSlots[i])
                {
                    swordIdx = i;
                }
            }

            return skill != 0;
        }

        public void Recycle(Sword sword)
        {
            var index = sword.Id;
            if (index < _extraSwordNumber)
            {
                var swordId = _extraSlots[index];
                _extraCacheMap[swordId].Pool.Recycle(sword);
            }
            else
            {
                _basicPool.Recycle(sword);
            }
        }
    }
}
