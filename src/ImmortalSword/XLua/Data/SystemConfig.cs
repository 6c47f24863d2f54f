/*
 * Plain data class carrying the behead_amount and behead_param values, marked for Lua access
 * through XLua.
 */
using ImmortalSword.XLua.Data;

using UnityEngine;

using XLua;

namespace ImmortalSword.XLua.Data
{
    [LuaCallCSharp(GenFlag.No)]
    [GCOptimize(OptimizeFlag.Default)]
    public class SystemConfig
    {
        public int behead_amount;
        public float behead_param;
    }
}
