using System.Collections.Generic;
using SelmeTix.Algorithm;
using UnityEngine;

namespace ImmortalSword.Battle.Enemy.Reorder
{
    /// <summary>
    /// Takes every size-1 unit off the board and puts them back in random empty cells of the
    /// enemy field: the board's MaxLines lines down from its last line, where no unit has reached
    /// the terminus.
    /// </summary>
    public class RandomMove : IReorderRule
    {
        private readonly List<Unit> _unitList;
        private UnitBoard _board;

        public RandomMove()
        {
            _unitList = new List<Unit>();
        }

        public void Reorder(UnitBoard board)
        {
            _board = board;
            CollectUnits();
            RandomPuts();
            _unitList.Clear();
        }

        private void CollectUnits()
        {
            foreach (Unit unit in _board.AllUnits())
            {
                // Larger units keep their places.
                if (unit.Size != 1)
                    continue;
                _board.Remove(unit);
                _unitList.Add(unit);
            }
        }

        private void RandomPuts()
        {
            int count = _unitList.Count;
            if (count <= 0)
                return;
            
            // The placement odds need the true count of empty cells, so every unit finds one.
            int first = _board.LastLine - _board.MaxLines + 1;
            int emptySlots = 0;
            for (int ln = first; ln <= _board.LastLine; ln++)
                for (int col = 0, max = _board.MaxColumn(ln); col < max; col++)
                    if (_board.IsCellEmpty(ln, col)) emptySlots++;
            var enumerator = _unitList.RandomEnumerator(count);
            Unit unit = null;
            if (enumerator.MoveNext())
                unit = enumerator.Current;
            for (int ln = first; ln <= _board.LastLine; ln++)
            {
                int max = _board.MaxColumn(ln);
                for (int col = 0; col < max; col++)
                {
                    if (!_board.IsCellEmpty(ln, col))
                        continue;
                    // Each empty cell takes the next unit with chance remaining units / remaining
                    // slots: 3 units over 45 slots gives 1 in 15.
                    if (Random.value < (float)count / emptySlots)
                    {
                        _board.Add(unit, ln, col);
                        count--;
                        // Placement stops as soon as every unit is down.
                        if (enumerator.MoveNext()) unit = enumerator.Current;
                        else return;
                    }
                    emptySlots--;
                }
            }
        }
    }
}
