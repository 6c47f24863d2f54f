/*
 * Gives each distinct string a dense int id, starting at 0 in the order strings are first seen.
 * One value per id is stored in an array that doubles when the ids outgrow it. Lookups by string
 * register unknown keys as a side effect, so Get or Remove with a new key uses up an id. Lookups
 * by int skip the dictionary and only check the id against the array's capacity.
 */
using System;
using System.Collections.Generic;

namespace SelmeTix.Algorithm
{
    /// <summary>
    /// 以英文Key访问对象
    /// </summary>
    public class StringMap<T>
    {
        private readonly Dictionary<string, int> _strMap;
        private T[] _array;
        private int _size;
        private int _last;

        public StringMap()
        {
            _strMap = new Dictionary<string, int>();
            _size = 4; // Start size.
            _array = new T[_size];
            _last = -1;
        }

        /// <summary>
        /// 返回key对应的id
        /// </summary>
        public int StringToHash(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                // -1 marks a null or empty key, and such a key is never stored.
                return -1;
            }

            if (_strMap.TryGetValue(str, out var id))
            {
                return id;
            }

            id = ++_last;
            _strMap.Add(str, id);
            // Example: the fifth new key gets id 4, which equals the start size 4, so the array
            // grows to 8 before the id is returned.
            if (id >= _size)
            {
                ExtendsArray();
            }

            return id;
        }

        private void ExtendsArray()
        {
            var newSize = _size * 2;
            var newArray = new T[newSize];
            for (int i = 0; i < _size; i++)
            {
                newArray[i] = _array[i];
            }

            _size = newSize;
            _array = newArray;
        }

        private void Check(int id)
        {
            // The bound is the capacity, not the number of registered ids, so an id in range with
            // no value set returns the default.
            if (id < 0 || id >= _size)
            {
                throw new Exception(string.Format("Invalid id : {0}", id));
            }
        }

        /// <summary>
        /// 设置元素
        /// </summary>
        public void Add(int id, T value)
        {
            Check(id);
            _array[id] = value;
        }

        /// <summary>
        /// 设置元素
        /// </summary>
        public void Add(string key, T value)
        {
            var id = StringToHash(key);
            _array[id] = value;
        }

        /// <summary>
        /// 移除元素
        /// </summary>
        public void Remove(int id)
        {
            Check(id);
            _array[id] = default(T);
        }

        /// <summary>
        /// 移除元素
        /// </summary>
        public void Remove(string key)
        {
            var id = StringToHash(key);
            _array[id] = default(T);
        }

        /// <summary>
        /// 以整形ID查找对象
        /// </summary>
        public T Get(int id)
        {
            Check(id);
            return _array[id];
        }

        /// <summary>
        /// 以英文Key查找对象
        /// </summary>
        public T Get(string key)
        {
            var id = StringToHash(key);
            return _array[id];
        }
    }
}
