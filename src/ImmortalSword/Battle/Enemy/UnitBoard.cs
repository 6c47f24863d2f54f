/*
 * Stores enemy units on a staggered hexagonal grid whose lines are absolute, ever-growing numbers
 * mapped into a ring of rows by LineIndex. Even lines hold one cell fewer than odd lines and sit
 * half a cell to the right. Add and Remove fill or clear every cell a unit covers and keep per-row
 * monster and prop counters, which keep the head and tail lines current. Advance and Retreat shift
 * the board position by whole lines, and retreated lines are consumed by later advances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ImmortalSword.Battle.Config;
using UnityEngine;

namespace ImmortalSword.Battle.Enemy
{
    public class UnitBoard
    {
        private readonly Unit[][] _matrix;
        /// <summary>
        /// Count of units anchored in each ring row, monsters and props kept apart; a size-2 unit
        /// counts only on its anchor line.
        /// </summary>
        private readonly int[] _monsterLineCounters;
        private readonly int[] _propLineCounters;
        private readonly Vector2Int _matrixSize;
        private readonly Vector2 _cellSize;
        private readonly int _maxLines;
        private readonly float _evenLineOrigin;
        private readonly float _oddLineOrigin;
        private readonly Vector3 _origin;
        private Vector3 _pos;
        /// <summary>
        /// _lastLine is the highest line created. _monsterHead and _propHead are the lowest lines
        /// holding a monster or a prop, and _unitTail is the highest line still holding any unit.
        /// </summary>
        private int _lastLine;
        private int _monsterHead;
        private int _unitTail;
        private int _propHead;
        /// <summary>
        /// _movedLines counts lines the board has shifted down; _backLines counts retreated lines
        /// that Advance must win back before it adds new lines.
        /// </summary>
        private int _movedLines;
        private int _backLines;

        private int _monsterCount;
        private int _buffCount;

        public int MatrixColumn => _matrixSize.x;
        public int MatrixLine => _matrixSize.y;
        public float CellWidth => _cellSize.x;
        public float CellHeight => _cellSize.y;
        public int MaxUnits => _maxLines * _matrixSize.x;
        public int NewLine => _lastLine + 1;
        public int LastLine => _lastLine;
        public int BrokenLine => _unitTail + 1;
        public int UnitTail => _unitTail;
        public int PropHead => _propHead;
        public Vector3 Origin => _origin;
        public Vector3 Position => _pos;
        public int MaxLines => _maxLines;
        public int MonsterAdvanceLines => _lastLine - _monsterHead - _backLines + 1;
        public bool MonsterReachTerminus => MonsterAdvanceLines > _maxLines;
        private int PropAdvanceLines => _lastLine - _propHead - _backLines + 1;
        public bool PropReachTerminus => PropAdvanceLines > _maxLines;

        public UnitBoard(SceneConfig config)
        {
            _matrixSize = config.MatrixSize;
            // The row count is rounded up to even so a line and its ring row share parity;
            // otherwise lines ln and ln + rows would share a row with different widths and
            // offsets.
            if (_matrixSize.y % 2 == 1) _matrixSize.y++;
            _cellSize = config.CellSize;
            _matrix = new Unit[_matrixSize.y][];
            _monsterLineCounters = new int[_matrixSize.y];
            _propLineCounters = new int[_matrixSize.y];
            for (int i = 0; i < _matrixSize.y; i++)
            {
                _matrix[i] = new Unit[_matrixSize.x];
            }

            _origin = Vector3.zero;
            // E.g. a scene 10 high with cells 1 high and a margin of 2 puts the origin at 3.5.
            _origin.y = (config.Size.y + config.CellSize.y) * 0.5f - config.VerticalMargin;

            _maxLines = config.EnemyLines;
            // Centres the rows: with 6 columns of width 1, even lines start at -2 (5 cells, -2 to
            // 2) and odd lines at -2.5 (6 cells, -2.5 to 2.5).
            var halfWidth = _cellSize.x * (_matrixSize.x * 0.5f);
            _evenLineOrigin = _cellSize.x - halfWidth;
            _oddLineOrigin = _cellSize.x * 0.5f - halfWidth;
        }

        /// <summary>
        /// Must run before the first Add, because the constructor leaves the heads at 0;
        /// int.MaxValue heads let the first added unit become head, and _lastLine of -1 makes
        /// NewLine 0.
        /// </summary>
        public void Reset()
        {
            _lastLine = -1;
            _monsterHead = int.MaxValue;
            _propHead = int.MaxValue;
            _unitTail = -1;
            _movedLines = 0;
            _backLines = 0;
            _pos = _origin;
        }

        /// <summary>
        /// C#'s % keeps the sign, so -3 % 2 is -1; the absolute value gives 1 for every odd line.
        /// </summary>
        public static int LineOdevity(int ln)
        {
            int n = ln % 2;
            if (n < 0) n = -n;
            return n;
        }

        private static bool IsEvenLine(int ln) => ln % 2 == 0;

        /// <summary>
        /// E.g. ln -1 with 8 rows gives 7, so negative lines wrap to the end of the ring.
        /// </summary>
        private static int LineMod(int ln, int maxLn)
        {
            ln %= maxLn;
            if (ln < 0)
            {
                ln += maxLn;
            }
            return ln;
        }

        /// <summary>
        /// Compares ring rows, since MatrixIterator passes a row index rather than an absolute
        /// line.
        /// </summary>
        private static bool IsAnchorOf(Unit unit, int ln, int col, int maxLn) => LineMod(unit.Line, maxLn) == LineMod(ln, maxLn) && unit.Column == col;

        private int LineIndex(int ln) => LineMod(ln, _matrixSize.y);

        public int MaxColumn(int ln)
        {
            return IsEvenLine(ln) ? _matrixSize.x - 1 : _matrixSize.x;
        }

        public Vector2 LineCenter(int ln)
        {
            return new Vector2(_pos.x, _pos.y + ln * _cellSize.y);
        }

        public Vector2 ColumnCenter(int ln, int col)
        {
            // The y ignores ln: every column centre sits at the board head, half the enemy lines
            // below the origin.
            var matrixHead = _origin.y - (_maxLines * _cellSize.y * 0.5f);
            var x = (IsEvenLine(ln) ? _evenLineOrigin : _oddLineOrigin) + col * _cellSize.x;
            return new Vector2(x, matrixHead);
        }
        
        /// <summary>
        /// Local to the board, without _pos. A size-2 unit is shifted half a cell right to its
        /// centre: anchor at an even line, column 0, with 6 columns gives x -1.5, midway between
        /// its cells at -2 and -1.
        /// </summary>
        public Vector2 CellCenter(int ln, int col, int size)
        {
            var ox = IsEvenLine(ln) ? _evenLineOrigin : _oddLineOrigin;
            return new Vector2()
            {
                x = ox + col * _cellSize.x + (_cellSize.x * 0.5f) * (size - 1),
                y = ln * _cellSize.y
            };
        }

        public Vector2 UnitAnchor(Unit unit)
        {
            return CellCenter(unit.Line, unit.Column, unit.Size);
        }

        public bool IsCellEmpty(int ln, int col)
        {
            // Columns outside the line count as occupied, so edges block placement; lines are not
            // range-checked and wrap through the ring.
            if (col < 0) return false;
            var max = MaxColumn(ln);
            if (col >= max) return false;
            return Get(ln, col) == null;
        }

        public bool IsLeftUpEmpty(int ln, int col)
        {
            return IsCellEmpty(ln + 1, col - LineOdevity(ln));
        }

        public bool IsRightUpEmpty(int ln, int col)
        {
            return IsCellEmpty(ln + 1, col + 1 - LineOdevity(ln));
        }

        public bool IsLeftDownEmpty(int ln, int col)
        {
            return IsCellEmpty(ln - 1, col - LineOdevity(ln));
        }

        public bool IsRightDownEmpty(int ln, int col)
        {
            return IsCellEmpty(ln - 1, col - LineOdevity(ln) + 1);
        }

        /// <summary>
        /// Checks len cells from (ln, col), each step moving dy lines and to the right neighbour if
        /// dx &gt; 0, else the left one. A len of zero or less gives true.
        /// </summary>
        public bool IsSlantEmpty(int ln, int col, int dx, int dy, int len)
        {
            while (len > 0)
            {
                if (!IsCellEmpty(ln, col)) return false;
                col -= LineOdevity(ln);
                if (dx > 0) ++col;
                ln += dy;
                --len;
            }
            return true;
        }

        public bool IsAnchorOf(Unit unit, int ln, int col)
        {
            return IsAnchorOf(unit, ln, col, _matrixSize.y);
        }

        /// <summary>
        /// Lists (column, line) of empty cells from the monster head up to the last line not
        /// retreated from; with no monsters the head is past that range and nothing is added.
        /// </summary>
        public void FindEmptyCells(List<Vector2Int> results)
        {
            results.Clear();
            int i, j;
            for (i = _lastLine - _backLines, j = _monsterHead; j <= i; j++)
            {
                var units = _matrix[LineIndex(j)];
                for (int k = MaxColumn(j), p = 0; p < k; p++)
                {
                    if (units[p] == null)
                    {
                        results.Add(new Vector2Int(p, j));
                    }
                }
            }
        }

        private void TryCollectMonster(int ln, int col, ICollection<MonsterUnit> list)
        {
            var max = MaxColumn(ln);
            if (col < 0 || col >= max) return;
            Unit unit = _matrix[LineIndex(ln)][col];
            // Contains keeps a size-2 monster reached through several neighbouring cells from
            // being added twice.
            if (unit != null && unit is MonsterUnit m && !list.Contains(m))
            {
                list.Add(m);
            }
        }

        public void GetCircleMonsters(int ln, int col, ICollection<MonsterUnit> results)
        {
            TryCollectMonster(ln, col - 1, results);
            TryCollectMonster(ln, col + 1, results);
            int odevity = LineOdevity(ln);
            int col1 = col - odevity;
            TryCollectMonster(ln - 1, col1, results);
            TryCollectMonster(ln - 1, col1 + 1, results);
            TryCollectMonster(ln + 1, col1, results);
            TryCollectMonster(ln + 1, col1 + 1, results);
        }

        public void GetLineMonsters(int ln, ICollection<MonsterUnit> results)
        {
            MonsterUnit cmp = null;
            var units = _matrix[LineIndex(ln)];
            int max = MaxColumn(ln);
            for (int i = 0; i < max; i++)
            {
                var t = units[i];
                if (t != null && t is MonsterUnit m)
                {
                    // A size-2 monster covers two adjacent cells of its anchor line; comparing
                    // with the last added monster keeps it from being added twice.
                    if (t.Size <= 1 || m != cmp)
                    {
                        cmp = m;
                        results.Add(m);
                    }
                }
            }
        }

        public void GetColumnMonsters(int ln, int col, ICollection<MonsterUnit> results)
        {
            int odevity = LineOdevity(ln);
            MonsterUnit cmp = null;
            // Walks from the monster head to the tail, keeping only lines of ln's parity so the
            // column index means the same x.
            for (int i = _monsterHead, j = _unitTail; i <= j; i++)
            {
                if (LineOdevity(i) != odevity) continue;
                Unit unit = _matrix[LineIndex(i)][col];
                if (unit != null && unit is MonsterUnit m)
                {
                    if (unit.Size <= 1 || m != cmp)
                    {
                        cmp = m;
                        results.Add(m);
                    }
                }
            }
        }

        /// <summary>
        /// Inverse of CellCenter relative to the board's current position: the line is rounded
        /// first, then the column using that line's offset.
        /// </summary>
        private void GetCell(Vector2 pos, out int ln, out int col)
        {
            pos -= (Vector2) _pos;
            ln = Mathf.RoundToInt(pos.y / _cellSize.y);
            var ox = IsEvenLine(ln) ? _evenLineOrigin : _oddLineOrigin;
            col = Mathf.RoundToInt((pos.x - ox) / _cellSize.x);
        }
        
        /// <summary>
        /// Returns the closest live monster other than ignore among the six cells around the cell
        /// under pos, if it is nearer than 10 units (squared 100). The cell itself is skipped.
        /// </summary>
        public MonsterUnit GetNearestNeighborMonster(Vector2 pos, Unit ignore)
        {
            MonsterUnit result = null;
            GetCell(pos, out int l, out int c);
            var sqrMin = 100f;
            int odevity = LineOdevity(l);
            for (int i = 0; i < 3; i++)
            {
                int ln = l - i;
                int col = c + ((i + (1 - odevity)) >> 1) - 1;
                var odevity1 = LineOdevity(ln);
                for (int j = 0; j < 3; j++)
                {
                    int ln1 = ln + j;
                    int col1 = col + ((j + (1 - odevity1)) >> 1);
                    var cMax = MaxColumn(ln1);
                    if (col1 < 0 || col1 >= cMax) continue;
                    if (ln1 == l && col1 == c) continue;
                    if (Math.Abs(ln1 - l) > 1) continue;

                    Unit unit = Get(ln1, col1);
                    if (unit == null || !unit.Alive || unit == ignore) continue;

                    if (unit is MonsterUnit m)
                    {
                        var sqr = ((Vector2) unit.Position - pos).sqrMagnitude;
                        if (sqr < sqrMin)
                        {
                            result = m;
                            sqrMin = sqr;
                        }
                    }
                    
                }
            }

            return result;
        }

        /// <summary>
        /// Only the line wraps; a column outside the row throws from the array.
        /// </summary>
        public Unit Get(int ln, int col)
        {
            return _matrix[LineIndex(ln)][col];
        }
        
        /// <summary>
        /// Throws if col is outside the line or the cell is taken, so two units never share a cell.
        /// </summary>
        private void Set(int ln, int col, Unit unit)
        {
            if (col < 0 || col >= MaxColumn(ln))
            {
                throw new Exception("Argument 'col' out of bounds");
            }

            int i = LineIndex(ln);
            if (_matrix[i][col] != null)
            {
                throw new Exception("Target cell is not empty");
            }

            _matrix[i][col] = unit;
        }

        /// <summary>
        /// Throws unless the cell holds exactly this unit.
        /// </summary>
        private void Unset(int ln, int col, Unit unit)
        {
            if (col < 0 || col >= MaxColumn(ln))
            {
                throw new Exception("Argument 'col' out of bounds");
            }

            int i = LineIndex(ln);
            if (_matrix[i][col] != unit)
            {
                throw new Exception("Target cell is not target unit");
            }
            _matrix[i][col] = null;
        }

        private void Fill(int ln, int col, int size, Unit unit)
        {
            int odevity = LineOdevity(ln);
            for (int i = 0; i < size; i++)
            {
                int ln1 = ln - i;
                int col1 = col + ((i + (1 - odevity)) >> 1);
                int odevity1 = LineOdevity(ln1);

                for (int j = 0; j < size; j++)
                {
                    int ln2 = ln1 + j;
                    int col2 = col1 + ((j + (1 - odevity1)) >> 1);
                    Set(ln2, col2, unit);
                }
            }
        }

        /// <summary>
        /// Clears the same cells Fill set, in the same order.
        /// </summary>
        private void InvertFill(int ln, int col, int size, Unit unit)
        {
            int odevity = LineOdevity(ln);
            for (int i = 0; i < size; i++)
            {
                int ln1 = ln - i;
                int col1 = col + ((i + (1 - odevity)) >> 1);
                int odevity1 = LineOdevity(ln1);

                for (int j = 0; j < size; j++)
                {
                    int ln2 = ln1 + j;
                    int col2 = col1 + ((j + (1 - odevity1)) >> 1);
                    Unset(ln2, col2, unit);
                }
            }
        }

        public void Add(Unit unit, int ln, int col)
        {
            // A unit already placed (Column 0 or more) is ignored, so Remove or MoveUnit must come
            // first.
            if (unit.Column >= 0) return;

            unit.Line = ln;
            unit.Column = col;

            int size = unit.Size;
            if (size == 1)
            {
                Set(ln, col, unit);
            }
            else
            {
                Fill(ln, col, size, unit);
            }

            // Counters and heads use only the anchor line, even for units covering several lines.
            if (unit is MonsterUnit)
            {
                _monsterLineCounters[LineIndex(ln)]++;
                if (ln < _monsterHead)
                {
                    _monsterHead = ln;
                }
            }
            else
            {
                _propLineCounters[LineIndex(ln)]++;
                if (ln < _propHead)
                {
                    _propHead = ln;
                }
            }

            // _lastLine and _unitTail only grow here.
            if (ln > _lastLine) _lastLine = ln;
            if (ln > _unitTail) _unitTail = ln;
        }

        public void Remove(Unit unit)
        {
            int col = unit.Column;
            if (col < 0) return;
            
            int ln = unit.Line;
            int size = unit.Size;
            if (size == 1)
            {
                Unset(ln, col, unit);
            }
            else
            {
                InvertFill(ln, col, size, unit);
            }
            
            // Marks the unit as off the board, so a later Add is accepted and a second Remove does
            // nothing.
            unit.Column = -1;

            if (unit is MonsterUnit)
            {
                _monsterLineCounters[LineIndex(ln)]--;
                
                // Heads and tail are rescanned only when the removed anchor line was that
                // boundary.
                if (ln == _monsterHead)
                {
                    UpdateMonsterHead();
                }
            }
            else
            {
                _propLineCounters[LineIndex(ln)]--;
                
                if (ln == _propHead)
                {
                    UpdatePropHead();
                }
            }

            if (ln == _unitTail)
            {
                UpdateTailLine();
            }
        }

        private void UpdateMonsterHead()
        {
            int index = LineIndex(_monsterHead);
            // Stops at the first line with monsters or at _lastLine + 1; with none left,
            // MonsterAdvanceLines becomes -_backLines.
            while (_monsterLineCounters[index] == 0 && _monsterHead <= _lastLine)
            {
                ++_monsterHead;
                index = LineIndex(_monsterHead);
            }
        }

        private void UpdatePropHead()
        {
            int index = LineIndex(_propHead);
            while (_propLineCounters[index] == 0 && _propHead <= _lastLine)
            {
                ++_propHead;
                index = LineIndex(_propHead);
            }
        }

        private void UpdateTailLine()
        {
            int index = LineIndex(_unitTail);
            // Walks down past lines with neither monsters nor props, never going below the monster
            // head.
            while (_monsterLineCounters[index] == 0 && _propLineCounters[index] == 0 && _unitTail > _monsterHead)
            {
                --_unitTail;
                index = LineIndex(_unitTail);
            }
        }

        public void MoveUnit(Unit unit, int ln, int col)
        {
            // Remove resets Column to -1 first, which lets Add accept the unit.
            Remove(unit);
            Add(unit, ln, col);
        }

        public void Advance()
        {
            bool failed = false;
            // A pending back line is consumed instead of creating a new line.
            if (_backLines > 0)
            {
                _backLines--;
                failed = true;
            }

            var lns = _lastLine - _movedLines - _backLines + 1;
            var f = Math.Max(lns, 1);
            if (lns <= 0 && !failed)
            {
                _lastLine += f;
            }

            _movedLines += f;
            _pos.y -= _cellSize.y * f;
        }

        public void Retreat(int lines)
        {
            // Clamped so _movedLines stays at least _monsterHead + 1, and never below 0. E.g. moved
            // 10, head 7 and a request of 5 give 2.
            lines = Math.Max(0, Math.Min(_movedLines - _monsterHead - 1, lines));
            // Back lines are won back one per Advance before any new line is created; the board
            // moves up by the clamped count.
            _backLines += lines;
            _movedLines -= lines;
            _pos.y += _cellSize.y * lines;
        }
        
        /// <summary>
        /// Yields each distinct unit of type T in one ring row, skipping a repeat of the unit just
        /// returned, so a size-2 unit covering two adjacent cells comes once.
        /// </summary>
        public struct LineIterator<T> : IEnumerator<T> where T : Unit
        {
            private readonly Unit[] _units;
            private Unit _current;
            private int _index;

            object IEnumerator.Current => Current;
            public T Current => _current as T;

            public LineIterator(Unit[] units)
            {
                _units = units;
                _current = null;
                _index = -1;
            }

            public bool MoveNext()
            {
                Unit unit = null;
                int ceil = _units.Length - 1;
                while (_index < ceil)
                {
                    unit = _units[++_index];
                    if (unit != null && unit != _current && unit is T) break;
                    unit = null;
                }
                _current = unit;
                return _current != null;
            }

            public void Reset()
            {
                _current = null;
                _index = -1;
            }

            public void Dispose()
            {
            }

            /// <summary>
            /// Returns a copy of the struct, so foreach can use it directly without boxing.
            /// </summary>
            public LineIterator<T> GetEnumerator()
            {
                return this;
            }
        }
        
        /// <summary>
        /// Walks one column through ring rows of the given parity, in row order rather than line
        /// order; with an even row count the row parity matches the line parity.
        /// </summary>
        public struct ColumnIterator<T> : IEnumerator<T> where T : Unit
        {
            private readonly Unit[][] _matrix;
            private readonly int _lineOdevity;
            private readonly int _column;
            private int _line;
            private Unit _current;

            object IEnumerator.Current => Current;
            public T Current => _current as T;

            public ColumnIterator(Unit[][] matrix, int lineOdevity, int column)
            {
                _matrix = matrix;
                _current = null;
                _lineOdevity = lineOdevity;
                _column = column;
                _line = -1;
            }

            public bool MoveNext()
            {
                Unit unit = null;
                int ceil = _matrix.Length - 1;
                while (_line < ceil)
                {
                    int l = ++_line;
                    if (LineOdevity(l) == _lineOdevity)
                    {
                        unit = _matrix[_line][_column];
                        if (unit != null)
                        {
                            if (unit != _current && unit is T) break;
                        }
                        unit = null;
                    }
                }

                _current = unit;
                return _current != null;
            }

            public void Reset()
            {
                _current = null;
                _line = -1;
            }

            public void Dispose()
            {
            }

            public ColumnIterator<T> GetEnumerator()
            {
                return this;
            }
        }
        
        /// <summary>
        /// Walks every cell row by row in ring order and returns size-1 units, and larger units
        /// only at their anchor cell, so each unit appears once.
        /// </summary>
        public struct MatrixIterator : IEnumerator<Unit>
        {
            private readonly Unit[][] _matrix;
            private readonly Vector2Int _size;
            private Unit _current;
            private int _line;
            private int _column;

            object IEnumerator.Current => Current;
            public Unit Current => _current;

            public MatrixIterator(Unit[][] matrix, Vector2Int size)
            {
                _matrix = matrix;
                _size = size;
                _current = null;
                _line = 0;
                _column = -1;
            }

            public bool MoveNext()
            {
                Unit unit = null;
                // Continues until the last cell of the last row has been read.
                while (_line < _size.y - 1 || _column < _size.x - 1)
                {
                    ++_column;
                    if (_column == _size.x)
                    {
                        _column = 0;
                        ++_line;
                    }

                    unit = _matrix[_line][_column];
                    if (unit == null) continue;

                    if (unit.Size == 1 || IsAnchorOf(unit, _line, _column, _size.y)) break;
                    unit = null;
                }

                _current = unit;
                return _current != null;
            }

            public void Reset()
            {
                _current = null;
                _line = 0;
                _column = -1;
            }

            public void Dispose()
            {
            }

            public MatrixIterator GetEnumerator()
            {
                return this;
            }
        }

        public MatrixIterator AllUnits()
        {
            return new MatrixIterator(_matrix, _matrixSize);
        }
        
        public LineIterator<MonsterUnit> LineMonsters(int ln)
        {
            return new LineIterator<MonsterUnit>(_matrix[LineIndex(ln)]);
        }
        
        public LineIterator<PropUnit> LineProps(int ln)
        {
            return new LineIterator<PropUnit>(_matrix[LineIndex(ln)]);
        }

        /// <summary>
        /// Checks the column against the full matrix width; the line parity is not checked.
        /// </summary>
        public ColumnIterator<MonsterUnit> ColumnMonsters(int lineOdevity, int column)
        {
            if (column < 0 || column >= _matrixSize.x )
            {
                throw new Exception("Argument 'column' out of bounds");
            }

            return new ColumnIterator<MonsterUnit>(_matrix, lineOdevity, column);
        }
    }
}
