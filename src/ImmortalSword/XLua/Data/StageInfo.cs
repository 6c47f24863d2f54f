/*
 * Plain data record for a stage, holding its id and its random_buff_id array for Lua access.
 */
using ImmortalSword.XLua.Data;

using UnityEngine;

using XLua;

namespace ImmortalSword.XLua.Data
{
    [LuaCallCSharp(GenFlag.No)]
    [GCOptimize(OptimizeFlag.Default)]
    public class StageInfo
    {
        public uint      id;
        public uint[]    random_buff_id;
    }
}
