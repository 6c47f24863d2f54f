/*
 * Rebuilds the board layout. Every unit is taken off the board, monsters are ordered by descending
 * Hp, other units are inserted at random positions, and the list is then shuffled within
 * fixed-size chunks. Size-2 units are placed first, scanning from the last line downward and left
 * to right, and size-1 units fill the free cells in a second pass. The two lists are reused
 * between calls and emptied at the end.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ImmortalSword.Battle.Enemy.Reorder
{
    public class ReviveReorder : IReorderRule
    {
        private readonly List<Unit> _unitList;
        private readonly List<Unit> _buffList;
        
        private UnitBoard _board;
        
        public ReviveReorder()
        {
            _unitList = new List<Unit>();
            _buffList = new List<Unit>();
        }
        
        public void Reorder(UnitBoard board)
        {
            _board = board;
            CollectUnits();
            SortUnits();
            PutBigUnits();
            PutSmallUnits();
            _unitList.Clear();
            _buffList.Clear();
        }

        private void CollectUnits()
        {
            var iterator = _board.AllUnits();
            while (iterator.MoveNext())
            {
                var u = iterator.Current;
                _board.Remove(u);
                // Anything that is not a MonsterUnit, props included, goes to _buffList.
                if (u is MonsterUnit)
                    _unitList.Add(u);
                else
                    _buffList.Add(u);
            }
        }

        private void SwapUnit(int a, int b)
        {
            (_unitList[a], _unitList[b]) = (_unitList[b], _unitList[a]);
        }

        /// <summary>
        /// Puts higher Hp first: b.Hp - a.Hp is negative when a has more Hp.
        /// </summary>
        private static readonly System.Comparison<Unit> HpComparison = (a, b) => b.Hp - a.Hp;
        
        private void SortUnits()
        {
            _unitList.Sort(HpComparison);
            
            // 添加buff时打乱怪物
            foreach (var u in _buffList)
            {
                int index = Random.Range(0, _unitList.Count);
                _unitList.Insert(index, u);
            }

            // Shuffles inside chunks of MatrixColumn - 1 units, so the Hp order survives between
            // chunks. E.g. 6 columns and 12 units give chunks 0-4, 5-9 and 10-11, and each index
            // swaps with a random index of its own chunk, since Random.Range's int upper bound is
            // exclusive.
            int imax = _unitList.Count;
            int smax = _board.MatrixColumn - 1;
            for (int i = 0; i < imax; i += smax)
            {
                var j = Mathf.Min(i + smax, imax);
                var n = j - i;
                for (int k = 0; k < n; k++)
                {
                    SwapUnit(i + k, Random.Range(i, j));
                }
            }
        }

        /// <summary>
        /// Steps (ln, col) forward n times to the next cell where a size-long up-right slant is
        /// empty. It moves left to right and, past the last column that still fits the size, wraps
        /// to column 0 of the line below; starting from col -1, the first step checks column 0.
        /// </summary>
        private void NextCell(ref int ln, ref int col, int size, int n)
        {
            int max = _board.MaxColumn(ln);
            while (n > 0)
            {
                do
                {
                    col++;
                    if (col > max - size)
                    {
                        col = 0;
                        --ln;
                        max = _board.MaxColumn(ln);
                    }
                } while (!_board.IsSlantEmpty(ln, col, 1, 1, size));

                n--;
            }
        }

        private void PutBigUnits()
        {
            int size = _unitList.Count;
            // Remove never lowers LastLine, so placement starts from the highest line the board
            // has reached.
            int ln = _board.LastLine;
            int col = -1;
            int n = -1;
            for (int i = 0; i < size; i++)
            {
                Unit unit = _unitList[i];
                if (unit.Size == 2)
                {
                    // Steps by the list distance since the previous big unit, so a big unit lands
                    // about where its place in the shuffled list would put it among the small
                    // ones. E.g. big units at indices 3 and 5 take the 4th free anchor, then 2
                    // more.
                    NextCell(ref ln, ref col, 2, i - n);
                    _board.Add(unit, ln, col);
                    n = i;
                }
            }
        }

        private void PutSmallUnits()
        {
            int size = _unitList.Count;
            int ln = _board.LastLine;
            int col = -1;
            for (int i = 0; i < size; i++)
            {
                Unit unit = _unitList[i];
                if (unit.Size == 1)
                {
                    // Restarts at the top so small units fill the gaps left before and between the
                    // big ones.
                    NextCell(ref ln, ref col, 1, 1);
                    _board.Add(unit, ln, col);
                }
            }
        }
    }
}
