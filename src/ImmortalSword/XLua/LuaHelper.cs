/*
 * Wraps the shared Lua environment, taken from the xLua manager when the class is first used. Its
 * helpers read globals or run code, and turn any exception into a logged stack trace and the
 * type's default value.
 */
using XLua;
using UnityEngine;

namespace ImmortalSword.XLua
{
    public static class LuaHelper
    {
        private static readonly LuaEnv Lua;

        static LuaHelper()
        {
            Lua = MonoSingleton<XLuaManager>.Instance.GetLuaEnv();
        }

        /// <summary>
        /// Reads one global key. GetInPath below follows dotted paths such as
        /// CSharpProxy.DataProxy.GetSound.
        /// </summary>
        public static T Get<T>(string script)
        {
            try
            {
                return Lua.Global.Get<T>(script);
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.StackTrace);
                return default(T);
            }
        }

        /// <summary>
        /// Get lua value by path, default self is _G table.
        /// </summary>
        public static T GetInPath<T>(string script)
        {
            try
            {
                return Lua.Global.GetInPath<T>(script);
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.StackTrace);
                return default(T);
            }
        }

        public static void DoString(string script)
        {
            try
            {
                // The chunk name "chunk" labels this code in Lua error messages.
                Lua.DoString(script, "chunk");
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.StackTrace);
            }
        }
    }
}
