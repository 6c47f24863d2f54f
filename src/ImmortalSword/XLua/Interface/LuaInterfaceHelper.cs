/*
 * Returns the Lua table at CSharpProxy.BattleProxy as a C# battle proxy interface, using
 * LuaHelper's logging path lookup.
 */
using XLua;

namespace ImmortalSword.XLua.Interface
{
    public static class LuaInterfaceHelper
    {
        private static readonly LuaEnv Lua;

        static LuaInterfaceHelper()
        {
            Lua = MonoSingleton<XLuaManager>.Instance.GetLuaEnv();
        }

        public static IBattleProxy GetBattleProxy()
        {
            return LuaHelper.GetInPath<IBattleProxy>("CSharpProxy.BattleProxy");
        }
    }
}
