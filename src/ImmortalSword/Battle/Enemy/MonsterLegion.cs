/*
 * Holds the enemy formation as one moving transform plus a UnitBoard of line and column slots,
 * with a map from each unit's collider to the unit. Spawning asks MonsterFactory for a pooled unit
 * and registers it through AddUnit. Removal is driven by the factory's OnUnitRecycled after a unit
 * dies, which makes RemoveUnit free the slot and the map entry. Advance and Retreat shift the
 * board data first and then tween the transform to the board's new position; when an advance ends,
 * OnMoveComplete chooses between game over and the player's round. A living-monster count, delayed
 * deaths and a freeze counter sit alongside the board.
 */
using System;
using System.Collections.Generic;
using ImmortalSword.Battle.Config;
using ImmortalSword.Battle.Enemy.Feature;
using ImmortalSword.Data;
using ImmortalSword.Battle.Enemy.Reorder;
using ImmortalSword.XLua.Data;
using SelmeTix.Tween;
using SelmeTix.Time;
using SelmeTix.Unity;
using UnityEngine;
using Random = UnityEngine.Random;


namespace ImmortalSword.Battle.Enemy {
    public class MonsterLegion : MonoBehaviour {
        /// <summary>
        /// This is the duration, in seconds, of the ease-out tween used for both advancing and
        /// retreating.
        /// </summary>
        private const float MoveTime = 0.3f;

        private Transform _trans;

        // Config
        private SceneConfig _config;
        
        // Factory
        private MonsterFactory _factory;
        
        // Board
        private UnitBoard _board;

        // Monster Cache
        private Dictionary<Collider2D, Unit> _colliderMap;

        // Legion Move
        private Vector3 _moveStart;
        private Vector3 _moveDest;
        /// <summary>
        /// The tween is built once in Awake and replayed. It reads _moveStart and _moveDest every
        /// frame, so both must be set before Play.
        /// </summary>
        private ITweenPlayer _moveTween;
        
        // Delay Deaths
        private List<Unit> _delayDeaths;

        // Count
        private int _monsterCount;

        // Freeze
        private int _freezeRounds;

        // Events
        public event Action OnAddUnit;
        public event Action OnRemoveUnit;
        public event Action OnRound;
        public event Action OnAdvance;
        /// <summary>
        /// The same cached delegate is added to each monster's OnDying in AddUnit and removed again
        /// in RemoveUnit.
        /// </summary>
        private Action _onMonsterDying;

        // Property
        public int MonsterCount => _monsterCount;
        
        #region Interface
        
        private void Awake() {
            _trans = transform;
            _colliderMap = new Dictionary<Collider2D, Unit>();
            _moveTween = SimpleTween.EaseOut(MoveTween, MoveTime)
                .Then(OnMoveComplete);
            _delayDeaths = new List<Unit>();
            _onMonsterDying = OnMonsterDying;
        }

        private void Start() {
            _config = BattleSystem.Args.scene;
            _factory = BattleSystem.MonsterFactory;
            // The factory raises this event after it has pooled a dead unit, and that is the only
            // point where RemoveUnit runs.
            _factory.OnUnitRecycled += RemoveUnit;
            _board = new UnitBoard(_config);
        }
        
        #endregion

        #region Reset

        public void ResetPosition() {
            _board.Reset();
            // Only the board and the count are reset here; the collider map and any delayed deaths
            // are left as they are.
            _monsterCount = 0;
            _trans.localPosition = _board.Position;
        }

        #endregion
        
        #region Event Handler

        public void OnGameInit() {
            ResetPosition();
        }
        
        #endregion
        
        #region Unit Add/Remove

        private void AddUnit(Unit unit, UnitData data, int hp, int ln, int col) {
            unit.Initial(data);
            _board.Add(unit, ln, col);
            // For a MonsterUnit the collider comes from the border made in Initial, so Initial has
            // to run before this line.
            _colliderMap[unit.Collider] = unit;

            // Taking HP initialization for MonsterUnit.
            if (unit is MonsterUnit monster) {
                // The count goes up on spawn and down in OnMonsterDying when hp reaches zero, not
                // on removal. It therefore counts living monsters, not units on the board.
                _monsterCount++;
                monster.InitHp(hp);
                monster.OnDying += _onMonsterDying;
            }

            OnAddUnit?.Invoke();
        }

        private void RemoveUnit(Unit unit) {
            _board.Remove(unit);
            _colliderMap.Remove(unit.Collider);

            if (unit is MonsterUnit monster) {
                monster.OnDying -= _onMonsterDying;
            }

            // Release must come after the map removal: a MonsterUnit's Release returns its border,
            // and the collider key is read from that border.
            unit.Release();

            OnRemoveUnit?.Invoke();
        }

        #endregion

        #region Monster Spawn

        public Unit SpawnOne(uint id, int hp, int ln, int col) {
            var data = Repository.Unit.Get(id);
            // The position is in the legion's local space, because the unit is parented to _trans.
            var pos = _board.CellCenter(ln, col, data.size);
            var unit = _factory.CreateUnit(data, _trans, pos);
            AddUnit(unit, data, hp, ln, col);
            return unit;
        }

        /// <summary>
        /// The unit first lands in its cell and then moves from a point offset by easeLn cell
        /// heights on y back to that cell. For example, easeLn 2 with a cell height of 1.5 starts
        /// it 3 units above its destination.
        /// </summary>
        private void EaseSpawnOne(uint id, int hp, int ln, int col, int easeLn) {
            var unit = SpawnOne(id, hp, ln, col);
            // easing
            // round move with monster forward.
            var destPos = unit.LocalPosition;
            var easePos = destPos;
            easePos.y += easeLn * _board.CellHeight;
            unit.Move(easePos, destPos);
        }
        
        /// <summary>
        /// Freeing the old unit's board slot lets the new unit take the same line and column. A prop
        /// ignores hp, and a monster gets at least 1.
        /// </summary>
        public void ReplaceUnit(Unit unit, uint id, int hp = 0) {
            var ln = unit.Line;
            var col = unit.Column;
            
            // Only the board slot is freed here, so SpawnOne can reuse the same line and column.
            _board.Remove(unit);
            SpawnOne(id, hp, ln, col);
        }

        public void SpawnNewLine(
            uint col0, int hp0,
            uint col1, int hp1,
            uint col2, int hp2,
            uint col3, int hp3,
            uint col4, int hp4,
            uint col5, int hp5)
        {
            // Each non-zero id spawns a unit in the fixed column 0 to 5 of the board's new line.
            // An id of 0 leaves that column empty.
            var ln = _board.NewLine;
            if (col0 > 0) SpawnOne(col0, hp0, ln, 0);
            if (col1 > 0) SpawnOne(col1, hp1, ln, 1);
            if (col2 > 0) SpawnOne(col2, hp2, ln, 2);
            if (col3 > 0) SpawnOne(col3, hp3, ln, 3);
            if (col4 > 0) SpawnOne(col4, hp4, ln, 4);
            if (col5 > 0) SpawnOne(col5, hp5, ln, 5);
        }
        
        public void SpawnBrokenLine(
            int easeLn,
            uint col0, int hp0,
            uint col1, int hp1,
            uint col2, int hp2,
            uint col3, int hp3,
            uint col4, int hp4,
            uint col5, int hp5)
        {
            // This works like SpawnNewLine, but on the board's BrokenLine, and every unit eases in
            // from easeLn lines away.
            var ln = _board.BrokenLine;
            if (col0 > 0) EaseSpawnOne(col0, hp0, ln, 0, easeLn);
            if (col1 > 0) EaseSpawnOne(col1, hp1, ln, 1, easeLn);
            if (col2 > 0) EaseSpawnOne(col2, hp2, ln, 2, easeLn);
            if (col3 > 0) EaseSpawnOne(col3, hp3, ln, 3, easeLn);
            if (col4 > 0) EaseSpawnOne(col4, hp4, ln, 4, easeLn);
            if (col5 > 0) EaseSpawnOne(col5, hp5, ln, 5, easeLn);
        }

        public Vector2 CellPosition(int ln, int col, int size) {
            // CellCenter is local to the legion, so the board position is added to it. That is the
            // board's target position, which can differ from the transform while a move tween is
            // running.
            return _board.CellCenter(ln, col, size) + (Vector2)_board.Position;
        }

        public void SetUnitActive(int ln, int col, bool active) {
            var unit = _board.Get(ln, col);
            // This uses Unity's object truth test, so both an empty cell and a destroyed unit
            // return early.
            if (!unit) return;
            
            unit.Active = active;
            if (active) unit.DoShow();
        }
        #endregion

        #region Monster Query

        /// <summary>
        /// The result is 0 for an empty cell, 1 for a size-1 unit or for a cell of a larger unit
        /// that is not its anchor, and the full size only at the anchor. For example, a size-2 unit
        /// reports 2 at its anchor cell and 1 at its other cell.
        /// </summary>
        private int GetSpawnSize(int ln, int col) {
            var unit = _board.Get(ln, col);
            
            if (unit == null) {
                return 0;
            }

            if (unit.Size == 1) {
                return 1;
            }

            if (!_board.IsAnchorOf(unit, ln, col)) {
                return 1;
            }

            return unit.Size;
        }

        public void TailLineInfo(out int ln, out int col0, out int col1, out int col2, out int col3, out int col4, out int col5) {
            // The report always covers the tail line of the board, across its six columns.
            ln = _board.UnitTail;
            col0 = GetSpawnSize(ln, 0);
            col1 = GetSpawnSize(ln, 1);
            col2 = GetSpawnSize(ln, 2);
            col3 = GetSpawnSize(ln, 3);
            col4 = GetSpawnSize(ln, 4);
            col5 = GetSpawnSize(ln, 5);
        }

        #endregion

        #region Monster Move

        public void MonsterForwardOneLine(MonsterUnit monster) {
            // Global Slot
            var ln = monster.Line; 
            var col = monster.Column;

            // A result of -1 means neither diagonal ahead is free, and the monster stays where it
            // is.
            var newCol = FrontEmptySlot(ln, col, monster.Size);
            if (newCol == -1) {
                return;
            }
            
            var newLn = ln - 1;
            // update board and unit position.
            _board.MoveUnit(monster, newLn, newCol);
            // Smooth Move Speed.
            var dest = _board.CellCenter(newLn, newCol, monster.Size);
            monster.MoveTo(dest);
        }

        /// <summary>
        /// Two diagonal strips toward line ln - 1 are checked, shifted by the line's parity offset.
        /// The result is frontLnAbsCol0 when only the left strip is clear, frontLnAbsCol0 + 1 when
        /// only the right one is, a coin flip when both are, and -1 otherwise. For example, col 2
        /// with offset 1 and size 1 gives base 1: the left check starts at 1 and the right check at
        /// 2.
        /// </summary>
        private int FrontEmptySlot(int ln, int col, int size) {
            // ahead column has a slanting offset. from here beginning.
            var offset = UnitBoard.LineOdevity(ln);
            
            var frontLn = ln - 1;
            var frontLnAbsCol0 = col - offset;
            // column0 slant line:(ln, col0) to (ln - 1, col0 - 1);
            var emptyLeft = _board.IsSlantEmpty(frontLn, frontLnAbsCol0, 1, -1, size);
            
            var frontLnAbsCol1 = frontLnAbsCol0 + size;
            // column1 slant line:(ln, col1) to (ln - 1, col0 + 1);
            var emptyRight = _board.IsSlantEmpty(frontLn, frontLnAbsCol1, -1, -1, size);

            if (!emptyLeft && !emptyRight) {
                return -1;
            }

            if (emptyLeft && emptyRight) {
                if (Random.value < 0.5f) {
                    return frontLnAbsCol0;
                }
                return frontLnAbsCol0 + 1;
            }

            if (!emptyLeft) {
                return frontLnAbsCol0 + 1;
            }
            
            return frontLnAbsCol0;
        }
        #endregion

        #region Board Query
        
        public void FindEmptySlots(List<Vector2Int> results) {
            _board.FindEmptyCells(results);
        }

        public void GetAllMonster(List<MonsterUnit> results) {
            results.Clear();
            // The collider map holds every registered unit, so dead monsters are filtered out
            // through Alive.
            foreach (var unit in _colliderMap.Values) {
                if (unit is MonsterUnit monster && monster.Alive) {
                    results.Add(monster);
                }
            }
        }

        /// <summary>
        /// A partial Fisher–Yates shuffle puts a uniform random pick into each of the first
        /// min(count, n) slots, then trims the list to n. For example, 5 monsters with n = 2 gives
        /// two swaps and then RemoveRange(2, 3). When n is at least count, the whole list comes
        /// back shuffled. n must not be negative, or RemoveRange throws.
        /// </summary>
        public void GetRandomMonsters(int n, List<MonsterUnit> results) {
            GetAllMonster(results);
            
            // Random Cut
            var count = results.Count;
            var length = Math.Min(count, n);
            for (var i = 0; i < length; ++i) {
                var j = Random.Range(i, count);
                var tmp = results[i];
                results[i] = results[j];
                results[j] = tmp;
            }
            
            // Remove diff data
            if (count > n) {
                results.RemoveRange(n, count - n);
            }
        }

        public void GetEliteMonsters(List<MonsterUnit> results) {
            results.Clear();
            foreach (var unit in _colliderMap.Values) {
                if (unit is MonsterUnit monster && monster.Alive && monster.Type == UnitType.Elite) {
                    results.Add(monster);
                }
            }
        }
        
        #endregion

        #region Battle

        public void OnGameStart() {
        }

        public void OnRoundStart() {
            // Deaths registered during the last round are carried out before any unit runs its own
            // round start.
            if (_delayDeaths.Count > 0) KillDelayDeaths();

            foreach (var unit in _board.AllUnits()) {
                unit.OnRoundStart();
            }
            
            OnRound?.Invoke();
            
            // The next round is scheduled 0.5 seconds later, without waiting for anything else.
            Timer.SetTimeout(0.5f, BattleSystem.NextRound);
        }
        
        /// <summary>
        /// The devourer must be strictly larger than the food, so two equal sizes are refused. The
        /// devourer is cured by the food's current hp, and the food then tweens to the devourer and
        /// removes itself through its own devour-complete callback.
        /// </summary>
        public bool DevourMonster(MonsterUnit devourer, MonsterUnit food) {
            if (!devourer || !food) return false;
            if (devourer.Size <= food.Size) return false;
            
            // Make the unit more bigger
            BattleSystem.FightingRule.Cure(devourer, food.Hp);

            // Play Animation
            devourer.UnitAnimator.SetTrigger("Devour");

            // Be Devour
            food.BeDevour(devourer.LocalPosition);

            return true;
        }
        
        public bool SplitMonster(MonsterUnit monster, uint id, int hp) {
            // Only a monster of size 2 or more splits. It leaves the board and two new id units
            // fill col and col + 1, each with the same hp, both easing out from the old position.
            if (monster.Size < 2) return false;

            var ln = monster.Line;
            var col = monster.Column;
            var pos = monster.LocalPosition;

            _board.Remove(monster);

            var newA = SpawnOne(id, hp, ln, col);
            newA.Move(pos, _board.CellCenter(ln, col, newA.Size));

            var newB = SpawnOne(id, hp, ln, col + 1);
            newB.Move(pos, _board.CellCenter(ln, col + 1, newB.Size));
            return true;
        }

        public MonsterUnit GetNearestNeighborMonster(Vector2 pos, Unit ignore) {
            return _board.GetNearestNeighborMonster(pos, ignore);
        }

        private void OnMonsterDying() {
            // This runs from MonsterUnit.AddHp when a hit brings hp to zero, which happens once
            // per life.
            _monsterCount--;
        }

        public Vector2 LineCenter(int ln) {
            return _board.LineCenter(ln);
        }

        public Vector2 ColumnCenter(int ln, int col) {
            return _board.ColumnCenter(ln, col);
        }

        public void GetCircleMonsters(int ln, int col, ICollection<MonsterUnit> results) {
            _board.GetCircleMonsters(ln, col, results);
        }

        public void GetLineMonsters(int ln, ICollection<MonsterUnit> result) {
            _board.GetLineMonsters(ln, result);
        }

        public void GetColumnMonsters(int ln, int col, ICollection<MonsterUnit> result) {
            _board.GetColumnMonsters(ln, col, result);
        }

        /// <summary>
        /// Every registered unit is checked, whether or not it is alive, and those matching the
        /// type mask are marked.
        /// </summary>
        public void MarkSelectable(int typeMask) {
            foreach (var pair in _colliderMap) {
                var unit = pair.Value;
                if (!unit.IsType(typeMask)) continue;
                unit.SetSelectable(true);
            }
        }

        public void ClearSelectable() {
            foreach (var pair in _colliderMap) {
                var unit = pair.Value;
                if (!unit.Selectable) continue;
                unit.SetSelectable(false);
            }
        }
        
        #endregion

        #region Round Level

        public void OnGameOver() {
        }

        /// <summary>
        /// BattleSystem is told about the retreat as soon as the tween starts, not when it ends,
        /// and nothing here checks for game over.
        /// </summary>
        public void Retreat(int lines) {
            _board.Retreat(lines);
            // Update Position Datas
            _moveStart = _trans.localPosition;
            _moveDest = _board.Position;
            // Play Move
            _moveTween.Play();
            
            BattleSystem.OnLegionRetreat(lines);
        }
        
        #endregion


        #region Release

        /// <summary>
        /// Delayed deaths are cleared first, so those units are not killed a second time at a later
        /// round start.
        /// </summary>
        public void OnGameRelease() {
            _delayDeaths.Clear();
            foreach (var unit in _board.AllUnits()) {
                unit.Kill();
            }
        }

        #endregion
        
        #region Freeze

        public void Freeze(int rounds) {
            _freezeRounds = rounds;
        }

        /// <summary>
        /// The result is true when the legion may move. After Freeze(2), two calls return false (2
        /// to 1, then 1 to 0) and the third returns true. An empty legion drops the freeze at once.
        /// </summary>
        public bool Unfreeze() {
            if (_freezeRounds <= 0) {
                return true; // reach freeze round, unfreeze.
            }
            
            if (_monsterCount == 0) {
                _freezeRounds = 0;
                return true;
            }
            
            _freezeRounds--;
            return false;
        }
        
        #endregion

        #region Advance

        /// <summary>
        /// OnAdvance fires when the tween starts; the results of the advance are handled in
        /// OnMoveComplete.
        /// </summary>
        public void Advance() {
            // Board Data Move
            _board.Advance();
            // Update Position Datas
            _moveStart = _trans.localPosition;
            _moveDest = _board.Position;
            // Play Move
            _moveTween.Play();

            OnAdvance?.Invoke();
        }

        private void MoveTween(float t) {
            // Vector3.Lerp clamps t, so the legion never goes past its destination.
            _trans.localPosition = Vector3.Lerp(_moveStart, _moveDest, t);
        }

        private void OnMoveComplete() {
            // process monster rule result
            if (_board.MonsterReachTerminus) {
                BattleSystem.GameOver(false);
            } else {
                BattleSystem.PlayerRoundStart();
            }

            // remove the prop units reached bottom
            if (_board.PropReachTerminus) {
                RemoveTerminusProps();
            }

            // The flag passed on is true when the monsters have advanced by exactly the board's
            // maximum number of lines.
            BattleSystem.OnMoveComplete(_board.MaxLines == _board.MonsterAdvanceLines);
        }

        private void RemoveTerminusProps() {
            // Only props on the PropHead line are killed here.
            foreach (var prop in _board.LineProps(_board.PropHead)) {
                prop.Kill();
            }
        }
        #endregion

        #region Cached Query Method

        public Unit GetUnit(Collider2D collider2d) {
            // A collider that is not registered gives null.
            if (!_colliderMap.TryGetValue(collider2d, out var unit)) {
                return null;
            }
            return unit;
        }

        #endregion

        #region Delay Death

        public void RegisterDelayDeath(Unit unit) {
            // Duplicates are not filtered out, so a unit added twice gets Kill called twice.
            _delayDeaths.Add(unit);
        }

        private void KillDelayDeaths() {
            foreach (var unit in _delayDeaths) {
                unit.Kill();
            }
            _delayDeaths.Clear();
        }

        #endregion

        #region Reorder

        public void Reorder(IReorderRule rule) {
            // The rule changes only the board data. Each unit is then sent to its new anchor so
            // the view matches the board.
            rule.Reorder(_board);
            foreach (var unit in _board.AllUnits()) {
                unit.MoveTo(_board.UnitAnchor(unit), false);
            }
        }
        #endregion
    }
}
