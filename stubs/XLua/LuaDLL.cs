// Replacement for xLua's native API binding (this machine has no xLua): each function hands on to the
// real Lua 5.4 C API through KeraLua.
using System;
using System.Collections.Generic;
using KLua = KeraLua.Lua;

namespace XLua.LuaDLL
{
    public delegate int lua_CSFunction(IntPtr L);

    public static class Lua
    {
        public const int LUA_REGISTRYINDEX = -1001000;

        // Delegates handed to native code must stay reachable for as long as Lua may call them.
        private static readonly List<KeraLua.LuaFunction> s_Alive = new List<KeraLua.LuaFunction>();
        private static int s_GetTableRef = -1;

        internal static KLua State(IntPtr L) => KLua.FromIntPtr(L);

        internal static void PushCSFunction(IntPtr L, lua_CSFunction function)
        {
            KeraLua.LuaFunction native = p => function(p);
            s_Alive.Add(native);
            State(L).PushCFunction(native);
        }

        public static int lua_gettop(IntPtr L) => State(L).GetTop();

        public static void lua_settop(IntPtr L, int newTop) => State(L).SetTop(newTop);

        public static int luaL_error(IntPtr L, string message) => State(L).Error(message);

        public static int load_error_func(IntPtr L, int reference)
        {
            var state = State(L);
            state.RawGetInteger(LUA_REGISTRYINDEX, reference);
            return state.GetTop();
        }

        public static void lua_getref(IntPtr L, int reference) => State(L).RawGetInteger(LUA_REGISTRYINDEX, reference);

        public static void xlua_pushasciistring(IntPtr L, string str) => State(L).PushString(str);

        /// <summary>t[k] for the table at index and the key on top, under pcall: 0, or an error code with the message.</summary>
        public static int xlua_pgettable(IntPtr L, int index)
        {
            var state = State(L);
            var table = state.AbsIndex(index);
            var key = state.GetTop();
            if (s_GetTableRef == -1)
            {
                state.LoadString("local t, k = ...; return t[k]");
                s_GetTableRef = state.Ref(KeraLua.LuaRegistry.Index);
            }

            state.RawGetInteger(LUA_REGISTRYINDEX, s_GetTableRef);
            state.PushCopy(table);
            state.PushCopy(key);
            var result = (int)state.PCall(2, 1, 0);
            state.Remove(key);
            return result;
        }

        public static bool lua_isfunction(IntPtr L, int index) => State(L).IsFunction(index);

        public static void lua_pushvalue(IntPtr L, int index) => State(L).PushCopy(index);

        public static void lua_remove(IntPtr L, int index) => State(L).Remove(index);

        public static void lua_pushboolean(IntPtr L, bool value) => State(L).PushBoolean(value);

        public static void xlua_pushinteger(IntPtr L, int value) => State(L).PushInteger(value);

        public static void xlua_pushuint(IntPtr L, uint value) => State(L).PushInteger(value);

        public static void lua_pushnumber(IntPtr L, double value) => State(L).PushNumber(value);

        public static int lua_pcall(IntPtr L, int nArgs, int nResults, int errfunc) => (int)State(L).PCall(nArgs, nResults, errfunc);

        public static int xlua_tointeger(IntPtr L, int index)
        {
            var state = State(L);
            return state.IsInteger(index) ? (int)state.ToInteger(index) : (int)state.ToNumber(index);
        }

        public static double lua_tonumber(IntPtr L, int index) => State(L).ToNumber(index);
    }
}
