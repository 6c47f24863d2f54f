/*
 * Memoizes values per key: Get returns a stored value, or calls the fetch delegate once and stores
 * its result. A fetch that throws is logged, yields default and stores nothing, so the next Get
 * for that key retries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelmeTix.Algorithm
{
    public class DataCache<TK, TV>
    {
        private readonly Dictionary<TK, TV> _dataMap;
        private readonly FetchData<TK, TV> _fetchData;

        public DataCache(FetchData<TK, TV> fetchData)
        {
            _fetchData = fetchData;
            _dataMap = new Dictionary<TK, TV>();
        }

        public TV Get(TK id)
        {
            if (_dataMap.TryGetValue(id, out var value)) return value;

            try
            {
                value = _fetchData(id);
            }
            catch (Exception e)
            {
                Debug.LogError(e.StackTrace);
                return default;
            }

            _dataMap.Add(id, value);

            return value;
        }
    }
}
