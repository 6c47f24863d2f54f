// Replacement for xLua's Utils registration helpers (this machine has no xLua): a wrap builds, between
// Begin and End, the tables of its type (methods, getters, setters; class functions and the constructor),
// and End joins them into the metatables that scripts reach through CS.Namespace.Type.
using System;
using XLua.LuaDLL;

namespace XLua
{
    public static class Utils
    {
        public const int GETTER_IDX = -2;
        public const int SETTER_IDX = -1;
        public const int CLS_META_IDX = -3;

        public static void BeginObjectRegister(Type type, IntPtr L, ObjectTranslator translator, int meta_count, int method_count,
            int getter_count, int setter_count, int type_id = -1)
        {
            var state = LuaDLL.Lua.State(L);
            for (var i = 0; i < 4; i++)
            {
                state.NewTable();
            }
        }

        public static void EndObjectRegister(Type type, IntPtr L, ObjectTranslator translator, lua_CSFunction csIndexer,
            lua_CSFunction csNewIndexer, Type base_type, lua_CSFunction arrayIndexer, lua_CSFunction arrayNewIndexer)
        {
            translator.EndRegister(L, type, false);
        }

        public static void BeginClassRegister(Type type, IntPtr L, lua_CSFunction creator, int class_field_count,
            int static_getter_count, int static_setter_count)
        {
            var state = LuaDLL.Lua.State(L);
            for (var i = 0; i < 4; i++)
            {
                state.NewTable();
            }

            if (creator != null) RegisterFunc(L, CLS_META_IDX, "__call", creator);
        }

        public static void EndClassRegister(Type type, IntPtr L, ObjectTranslator translator)
        {
            translator.EndRegister(L, type, true);
        }

        public static void RegisterFunc(IntPtr L, int idx, string name, lua_CSFunction func)
        {
            var state = LuaDLL.Lua.State(L);
            var table = state.AbsIndex(idx);
            LuaDLL.Lua.PushCSFunction(L, func);
            state.SetField(table, name);
        }
    }
}
