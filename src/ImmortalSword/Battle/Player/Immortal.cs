using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ImmortalSword.Battle.Buff;
using ImmortalSword.Battle.Config;
using ImmortalSword.Battle.Player.Rune;

namespace ImmortalSword.Battle.Player
{
    /// <summary>
    /// 仙人, the hero. Owns the swords (built by SwordFactory), throws them one after another when
    /// the aim is released and counts them home; once the whole volley is back the monsters take
    /// their round. Also owns the runes and the extra mirror.
    /// </summary>
    public class Immortal : MonoBehaviour, IBuffTarget
    {
        private static readonly int HashAim = Animator.StringToHash("Aim");
        private static readonly int HashEmit = Animator.StringToHash("Emit");

        // 【发射点】
        [SerializeField] private Transform emitPoint;

        // 【飞剑父节点】 every sword, copies included, is a child of it
        [SerializeField] private Transform swordRoot;

        [SerializeField] private Animator animator;

        [SerializeField] private ExtraMirror extraMirror;

        private ImmortalConfig _config;

        // the hero's own swords, in SwordFactory index order
        private readonly List<Sword> _swords = new List<Sword>();

        // swords of the current volley that are not back yet, copies included
        private readonly List<Sword> _outSwords = new List<Sword>();

        private readonly Dictionary<uint, RuneEntity> _runes = new Dictionary<uint, RuneEntity>();
        private RuneEntity _castingRune;

        private Coroutine _emitRoutine;
        private bool _volley;
        private float _surroundAngle;

        public Vector3 EmitPoint => emitPoint.position;

        /// <summary>
        /// Indices below the unlocked-sword count are the unlocked swords, as in SwordFactory.Get.
        /// </summary>
        public IReadOnlyList<Sword> AllSwords => _swords;

        private void Start()
        {
            _config = BattleSystem.Args.immortal;
        }

        private void Update()
        {
            // Idle swords circle the hero, evenly spread.
            _surroundAngle = (_surroundAngle + 360f / _config.SurroundPeriod * Time.deltaTime) % 360f;
            var center = EmitPoint;
            var step = 360f / _swords.Count;
            for (int i = 0, n = _swords.Count; i < n; ++i)
            {
                _swords[i].Surround(center, _config.SwordSurroundRadius, _surroundAngle + step * i);
            }
        }

        #region Game

        /// <summary>
        /// The swords are built once SwordFactory has loaded; the sword skill becomes a rune.
        /// </summary>
        public void OnGameInit()
        {
            SetExtraMirrorActive(false);
            StartCoroutine(LoadSwords(true));
        }

        /// <summary>
        /// The first player round begins once the swords that OnGameInit loads are in hand.
        /// </summary>
        public void OnGameStart()
        {
            StartCoroutine(StartFirstRound());
        }

        private IEnumerator StartFirstRound()
        {
            yield return BattleSystem.SwordFactory.WaitInitialComplete();
            while (_swords.Count == 0)
                yield return null;
            BattleSystem.PlayerRoundStart();
        }

        public void OnRoundStart()
        {
            for (int i = 0, n = _swords.Count; i < n; ++i)
            {
                _swords[i].OnRoundStart();
            }

            foreach (var rune in _runes.Values)
            {
                rune.RunRoundPassive();
            }
        }

        /// <summary>
        /// The swords out come home at once, and no monster round follows.
        /// </summary>
        public void OnGameOver()
        {
            BringBackAll();
        }

        public void OnGameRelease()
        {
            BringBackAll();
            ReleaseRunes();
            for (int i = 0, n = _swords.Count; i < n; ++i)
            {
                _swords[i].Release();
            }

            SetExtraMirrorActive(false);
        }

        /// <summary>
        /// Full teardown: the swords go back to their pools.
        /// </summary>
        public void Release()
        {
            StopAllCoroutines();
            ReleaseRunes();
            ReleaseSwords();
        }

        /// <summary>
        /// Reloads the sword models; SwordFactory only loads what changed.
        /// </summary>
        public void UpdateModel()
        {
            StartCoroutine(LoadSwords(false));
        }

        private IEnumerator LoadSwords(bool gameInit)
        {
            var factory = BattleSystem.SwordFactory;
            // Given back before the reload, while the slot layout they came from still holds.
            ReleaseSwords();
            factory.Initial();
            yield return factory.WaitInitialComplete();

            AddSwords(factory.SwordCount);
            if (gameInit && factory.TryGetSkillId(out var skill, out var swordIdx))
            {
                AddRune(skill, swordIdx);
            }
        }

        private void ReleaseSwords()
        {
            BringBackAll();
            var factory = BattleSystem.SwordFactory;
            for (int i = 0, n = _swords.Count; i < n; ++i)
            {
                var sword = _swords[i];
                sword.Release();
                factory.Recycle(sword);
            }

            _swords.Clear();
        }

        #endregion

        #region Swords

        /// <summary>
        /// Adds swords to the stock, at the emit point.
        /// </summary>
        public void AddSwords(int count)
        {
            var factory = BattleSystem.SwordFactory;
            var pos = swordRoot.InverseTransformPoint(EmitPoint);
            for (var i = 0; i < count; ++i)
            {
                // The index picks the pool: past the unlocked swords it is the basic one.
                _swords.Add(factory.Get(_swords.Count, swordRoot, pos));
            }
        }

        /// <summary>
        /// A new sword of the stock, flying off from where a sword hit the prop.
        /// </summary>
        public void AddSword(Vector3 localPos, Vector3 dir)
        {
            var sword = BattleSystem.SwordFactory.Get(_swords.Count, swordRoot, localPos);
            _swords.Add(sword);
            _outSwords.Add(sword);
            sword.Fly(dir);
            BattleSystem.OnAddSword();
        }

        /// <summary>
        /// 分裂: the sword becomes as many swords as the hero holds. The copies deal damageRatio of
        /// the slot damage, take over its buffs and spread evenly around its heading.
        /// </summary>
        public void SplitSword(Sword sword, float damageRatio)
        {
            var factory = BattleSystem.SwordFactory;
            var count = _swords.Count;
            var step = 360f / count;
            for (var i = 1; i < count; ++i)
            {
                var copy = factory.Get(sword.Id, swordRoot, sword.LocalPosition, damageRatio);
                copy.CopyFrom(sword);
                _outSwords.Add(copy);
                copy.Fly(Quaternion.Euler(0, 0, step * i) * sword.Direction);
            }

            BattleSystem.OnSplitSword();
        }

        /// <summary>
        /// Immediately: home at once, as if devoured. Otherwise it flies back.
        /// </summary>
        public void RecycleSword(Sword sword, bool immediately)
        {
            if (immediately)
                sword.Arrive();
            else
                sword.FlyBack();
        }

        #endregion

        #region Emit

        public void StartAim()
        {
            animator.SetBool(HashAim, true);
        }

        public void StopAim()
        {
            animator.SetBool(HashAim, false);
        }

        /// <summary>
        /// Throws every sword, ImmortalConfig.EmitInterval apart, to the first contact point that
        /// the aim found.
        /// </summary>
        public void StartEmit(Vector2 hitPoint, Vector2 direction)
        {
            animator.SetBool(HashAim, false);
            _volley = true;
            for (int i = 0, n = _swords.Count; i < n; ++i)
            {
                _swords[i].Ready();
                _outSwords.Add(_swords[i]);
            }

            _emitRoutine = StartCoroutine(EmitSwords(hitPoint, direction));
        }

        private IEnumerator EmitSwords(Vector2 hitPoint, Vector2 direction)
        {
            var wait = new WaitForSeconds(_config.EmitInterval);
            // Swords added during the volley are already flying, so the count is taken now.
            for (int i = 0, n = _swords.Count; i < n; ++i)
            {
                if (i > 0)
                {
                    yield return wait;
                }

                animator.SetTrigger(HashEmit);
                _swords[i].Emit(EmitPoint, hitPoint, direction);
                Game.AudioPlayer.PlaySwordEmit();
            }

            _emitRoutine = null;
        }

        private void StopEmit()
        {
            if (_emitRoutine != null)
            {
                StopCoroutine(_emitRoutine);
                _emitRoutine = null;
            }
        }

        /// <summary>
        /// Calls every sword of the volley home: those not thrown yet at once, the others fly back,
        /// with the game sped up for the recall.
        /// </summary>
        public void RecycleAll()
        {
            if (_outSwords.Count == 0)
                return;

            StopEmit();
            BattleSystem.TimeController.StartImmortalRecycle();
            var flying = 0;
            for (var i = _outSwords.Count - 1; i >= 0; --i)
            {
                var sword = _outSwords[i];
                if (sword.State == SwordState.Ready)
                {
                    sword.Arrive();
                }
                else if (sword.State != SwordState.Idle)
                {
                    // Idle here means already on its way back.
                    sword.FlyBack();
                    ++flying;
                }
            }

            Game.AudioPlayer.PlayRecycleSwords(flying);
        }

        /// <summary>
        /// Called by a sword when it is home. Copies go back to their pool; when the last sword of
        /// the volley is back, the monster round starts.
        /// </summary>
        public void OnSwordBack(Sword sword)
        {
            _outSwords.Remove(sword);
            if (sword.IsCopy)
            {
                sword.Release();
                BattleSystem.SwordFactory.Recycle(sword);
            }

            if (_volley && _outSwords.Count == 0)
            {
                _volley = false;
                BattleSystem.MonsterRoundStart();
            }
        }

        /// <summary>
        /// Ends the volley without a monster round: every sword out is home at once.
        /// </summary>
        private void BringBackAll()
        {
            _volley = false;
            StopEmit();
            for (var i = _outSwords.Count - 1; i >= 0; --i)
            {
                _outSwords[i].Arrive();
            }
        }

        #endregion

        #region Rune

        /// <summary>
        /// The rune works with the sword at swordIndex (0-based); a rune of the same id is replaced.
        /// </summary>
        public void AddRune(uint id, int swordIndex)
        {
            if (_runes.TryGetValue(id, out var old))
            {
                old.Release();
            }

            _runes[id] = BattleSystem.RuneFactory.Create(id, _swords[swordIndex]);
        }

        public void SetRuneUsableTimes(uint id, int times)
        {
            _runes[id].SetUsableTimes(times);
        }

        public void CastRune(uint id)
        {
            BattleSystem.OnRuneCasted();
            _castingRune = _runes[id];
            _castingRune.Cast();
        }

        /// <summary>
        /// Lua calls back once the rune has been displayed.
        /// </summary>
        public void ContinueRuneCast()
        {
            _castingRune.ContinueCast();
        }

        private void ReleaseRunes()
        {
            foreach (var rune in _runes.Values)
            {
                rune.Release();
            }

            _runes.Clear();
            _castingRune = null;
        }

        #endregion

        #region Mirror

        public void SetExtraMirrorActive(bool active)
        {
            extraMirror.Active = active;
        }

        /// <summary>
        /// Hit points only go to a mirror that a rune has put up.
        /// </summary>
        public void AddExtraMirrorHp(int hp)
        {
            if (extraMirror.Active)
            {
                extraMirror.AddHp(hp);
            }
        }

        #endregion
    }
}
