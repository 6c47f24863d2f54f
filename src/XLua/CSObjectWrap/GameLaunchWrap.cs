/*
 * Exposes GameLaunch to Lua through xLua: instances get no Lua-visible members, and the class gets
 * a constructor callback that builds a GameLaunch and pushes it back to Lua.
 */
namespace XLua.CSObjectWrap
{
    using System;
    using XLua;

    public class GameLaunchWrap
    {
        public static void __Register(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            Type t = typeof(GameLaunch);
            Utils.BeginObjectRegister(t, L, translator, 0, 0, 0, 0, -1);
            Utils.EndObjectRegister(t, L, translator, null, null, null, null, null);
            Utils.BeginClassRegister(t, L, __CreateInstance, 1, 0, 0);
            Utils.EndClassRegister(t, L, translator);
        }

        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        private static int __CreateInstance(IntPtr L)
        {
            try
            {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
                // Only a stack holding exactly one value creates the object; any other count skips
                // to the invalid-arguments error below.
                if (LuaDLL.Lua.lua_gettop(L) == 1)
                {
                    GameLaunch gameLaunch = new GameLaunch();
                    translator.Push(L, gameLaunch);
                    return 1;
                }
            }
            catch (Exception exception)
            {
                // Any exception from construction or pushing is raised as a Lua error that
                // includes the exception text.
                return LuaDLL.Lua.luaL_error(L, "c# exception:" + exception);
            }
            return LuaDLL.Lua.luaL_error(L, "invalid arguments to GameLaunch constructor!");
        }
    }
}
