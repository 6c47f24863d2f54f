/*
 * Picks up to a given number of random elements from a List without allocating, by running a
 * partial Fisher–Yates shuffle inside a struct enumerator. The extension method only builds the
 * enumerator. Each MoveNext swaps one random element into the next slot of the list itself, so the
 * list's order changes while it is enumerated.
 */
using System.Collections.Generic;

namespace SelmeTix.Algorithm
{
    /// <summary>
    /// 集合算法拓展
    /// </summary>
    public static class CollectionExt
    {
        /// <summary>
        /// 创建随机结果的枚举器，避免随机的时候堆内存申请
        /// </summary>
        /// <param name="list">随机集合</param>
        /// <param name="length">随机数量</param>
        /// <typeparam name="T">集合类型</typeparam>
        /// <returns>随机枚举器</returns>
        public static ListRandomEnumerator<T> RandomEnumerator<T>(this List<T> list, int length)
        {
            return new ListRandomEnumerator<T>(list, length);
        }
    }

    /// <summary>
    /// 集合随机枚举器
    /// </summary>
    public struct ListRandomEnumerator<T> : IEnumerator<T>
    {
        private readonly List<T> _list;

        private readonly int _count;

        private readonly int _amount;

        private int _index;

        private T _current;

        public ListRandomEnumerator(List<T> list, int length)
        {
            this._list = list;
            this._count = list.Count;
            // A length above Count is cut to Count; a length of 0 or an empty list ends at the
            // first MoveNext.
            this._amount = System.Math.Min(length, this._count);
            this._index = -1;
            this._current = default;
        }

        public bool MoveNext()
        {
            var next = this._index + 1;
            if (next == this._amount)
            {
                this._current = default;
                return false;
            }

            // Range with int arguments excludes the upper bound, so random falls in [next, Count).
            // For [a,b,c,d] and length 2, step 0 might pick index 2 and yield c, and step 1 picks
            // from indexes 1 to 3. Then next reaches 2 and enumeration stops.
            var random = UnityEngine.Random.Range(next, this._count);
            var temp = this._list[next];
            this._list[next] = this._list[random];
            this._list[random] = temp;
            this._current = this._list[next];

            this._index = next;
            return true;
        }

        public void Reset()
        {
            this._index = -1;
            this._current = default;
        }

        public T Current => this._current;

        object System.Collections.IEnumerator.Current => this.Current;

        public void Dispose()
        {
        }

        /// <summary>
        /// Returns a copy of the struct so foreach can use it directly without boxing.
        /// </summary>
        public ListRandomEnumerator<T> GetEnumerator()
        {
            return this;
        }
    }
}
