/*
 * Loads the monster head atlas and three unit prefabs, then keeps pooled instances of small
 * monsters, big monsters and props under this object's transform. Awake starts a coroutine that
 * first loads everything in a fixed order and then preheats each pool slowly. The atlas, the pools
 * and their instantiate hooks exist only after loading finishes. Each new instance gets its OnDead
 * wired to OnUnitDead, which returns the unit to its pool and then raises OnUnitRecycled.
 * CreateUnit uses the same size or type choice to hand out units from the matching pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ImmortalSword.Asset;
using ImmortalSword.XLua.Data;
using SelmeTix.Time;
using SelmeTix.Unity;
using UnityEngine;
using UnityEngine.U2D;


namespace ImmortalSword.Battle.Enemy {
    public class MonsterFactory : MonoBehaviour {
        #region OP

        /// <summary>
        /// The same capacity is passed to all three pools.
        /// </summary>
        private const int MaxPoolSize = 128;

        #endregion

        #region INSPECTOR

        /// <summary>
        /// These set how many instances each pool creates ahead of use, one per 0.1 seconds of real
        /// time. A value of zero or less skips that pool.
        /// </summary>
        [SerializeField] private int smallPreheat;
        [SerializeField] private int bigPreheat;
        [SerializeField] private int buffPreheat;

        #endregion

        #region MEMBER

        private Transform _trans;
        private SpriteAtlas _headAtlas;
        private PrefabPool<MonsterUnit> _smallPool;
        private PrefabPool<MonsterUnit> _bigPool;
        private PrefabPool<PropUnit> _buffPool;

        /// <summary>
        /// Caching the method group gives one delegate instance for every subscription, so no new
        /// delegate is allocated per unit.
        /// </summary>
        private Action<Unit> _onUnitDead;
        /// <summary>
        /// This is set only while preheating runs and is nulled afterwards.
        /// </summary>
        private WaitForSecondsRealtime _wait;

        public event Action<Unit> OnUnitRecycled;

        #endregion


        #region MONO

        private void Awake() {
            _trans = transform;
            _onUnitDead = OnUnitDead;

            // Loading is asynchronous, so CreateUnit and GetHeadIcon must not be called until the
            // coroutine has finished.
            Timer.SetCoroutine(Initial());
        }

        private void Start() {
            gameObject.SetActive(false);
        }

        #endregion

        #region COROUTINE

        private IEnumerator Initial() {
            yield return LoadPrefabs();
            yield return PreheatPrefabs();
        }

        private IEnumerator LoadPrefabs() {
            // Load Atlas
            var atlasResult = Loader.LoadMonsterAtlas();
            yield return atlasResult;
            _headAtlas = atlasResult.Value;
            
            // One result object serves both monster loads. Its Value is read right after each
            // yield, before the next load overwrites it.
            var monsterResult = new YieldResult<MonsterUnit>();
            yield return Loader.LoadMonster("Small", monsterResult);
            _smallPool = new PrefabPool<MonsterUnit>(_trans, monsterResult.Value, MaxPoolSize);
            
            yield return Loader.LoadMonster("Big", monsterResult);
            _bigPool = new PrefabPool<MonsterUnit>(_trans, monsterResult.Value, MaxPoolSize);

            var buffResult = Loader.LoadBuff("Prop");
            yield return buffResult;
            _buffPool = new PrefabPool<PropUnit>(_trans, buffResult.Value, MaxPoolSize);
            
            // The hooks are attached before any preheating, so preheated instances also report
            // their deaths.
            Action<MonsterUnit> onMonsterInstantiate = OnMonsterInstantiate;
            _smallPool.OnInstantiate += onMonsterInstantiate;
            _bigPool.OnInstantiate += onMonsterInstantiate;
            _buffPool.OnInstantiate += OnBuffInstantiate;
        }

        private IEnumerator PreheatPrefabs() {
            // A single wait object is shared by all preheat loops. Reset restarts its timer so it
            // can be yielded again.
            _wait = new WaitForSecondsRealtime(0.1f);

            yield return PreheatSpawn();
            yield return PreheatSmall();
            yield return PreheatBig();
            yield return PreheatBuff();

            _wait = null;
        }

        private IEnumerator PreheatSmall() {
            for (var i = 0; i < smallPreheat; ++i) {
                _smallPool.Preheat(1);
                yield return _wait;
                _wait.Reset();
            }
        }

        private IEnumerator PreheatBig() {
            for (var i = 0; i < bigPreheat; ++i) {
                _bigPool.Preheat(1);
                yield return _wait;
                _wait.Reset();
            }
        }

        private IEnumerator PreheatBuff() {
            for (var i = 0; i < buffPreheat; ++i) {
                _buffPool.Preheat(1);
                yield return _wait;
                _wait.Reset();
            }
        }

        private IEnumerator PreheatSpawn() {
            // Trigger spawn effect to reduce the first spawn delay
            var small = _smallPool.Get(new Vector3(100, 0, 0));
            yield return _wait;
            _smallPool.Recycle(small);
        }
        
        #endregion

        #region EVENT

        public void OnMonsterInstantiate(MonsterUnit monster) {
            monster.OnDead += _onUnitDead;
        }

        public void OnBuffInstantiate(PropUnit prop) {
            prop.OnDead += _onUnitDead;
        }

        private void OnUnitDead(Unit unit) {
            switch (unit) {
                case MonsterUnit monster:
                    // to distinguish the difference between small and big monster.
                    var pool = monster.Size > 1 ? _bigPool : _smallPool;
                    pool.Recycle(monster);
                    break;
                case PropUnit prop:
                    _buffPool.Recycle(prop);
                    break;
            }

            // The event is raised for every dead unit, including one that matches neither case and
            // so is not recycled.
            OnUnitRecycled?.Invoke(unit);
        }

        #endregion

        #region UNIT

        public Unit CreateUnit(UnitData info, Transform parent, Vector3 pos) {
            // The type check comes first, so a prop's size never affects which pool is used.
            if (info.type == (int)UnitType.Prop) {
                return _buffPool.Get(parent, pos);
            }

            var pool = info.size > 1 ? _bigPool : _smallPool;
            return pool.Get(parent, pos);
        }

        #endregion

        #region ATLAS

        public Sprite GetHeadIcon(string icon) {
            // Before the atlas has loaded, _headAtlas is null and this call throws.
            return _headAtlas.GetSprite(icon);
        }

        #endregion
    }
}
