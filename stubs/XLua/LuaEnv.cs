// Replacement for xLua's LuaEnv (this machine has no xLua): one real Lua 5.4 state (NLua), with the
// CS table through which scripts reach C# types, an error handler adding the traceback, and the
// generated register (XLua_Gen_Initer_Register__) run before first use, as xLua runs it.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using KLua = KeraLua.Lua;

namespace XLua
{
    public class LuaEnv : IDisposable
    {
        private static readonly List<Action<LuaEnv, ObjectTranslator>> s_Initers = new List<Action<LuaEnv, ObjectTranslator>>();
        private static bool s_RegisterRun;

        internal readonly NLua.Lua nlua;
        internal readonly ObjectTranslator translator;
        public readonly object luaEnvLock = new object();
        public int errorFuncRef;

        public IntPtr L => nlua.State.Handle;

        public LuaTable Global { get; }

        /// <summary>Generated code calls this from its static constructor to join the wraps and bridges.</summary>
        public static void AddIniter(Action<LuaEnv, ObjectTranslator> initer) => s_Initers.Add(initer);

        public LuaEnv()
        {
            if (!s_RegisterRun)
            {
                s_RegisterRun = true;
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    var register = assembly.GetType("XLua.CSObjectWrap.XLua_Gen_Initer_Register__");
                    if (register != null) RuntimeHelpers.RunClassConstructor(register.TypeHandle);
                }
            }

            nlua = new NLua.Lua();
            // Strings cross between C# and Lua as UTF-8, as in xLua.
            nlua.State.Encoding = System.Text.Encoding.UTF8;
            nlua.UseTraceback = true;
            translator = new ObjectTranslator(this);
            ObjectTranslatorPool.Instance.Add(L, translator);

            var state = nlua.State;
            state.LoadString("return function(e) return debug.traceback(tostring(e), 2) end");
            state.PCall(0, 1, 0);
            errorFuncRef = state.Ref(KeraLua.LuaRegistry.Index);
            state.PushGlobalTable();
            Global = new LuaTable(state.Ref(KeraLua.LuaRegistry.Index), this);
            translator.OpenCS();

            foreach (var initer in s_Initers)
            {
                initer(this, translator);
            }
        }

        public object[] DoString(string chunk, string chunkName = "chunk", LuaTable env = null)
        {
            lock (luaEnvLock)
            {
                var state = nlua.State;
                var oldTop = state.GetTop();
                var errFunc = LuaDLL.Lua.load_error_func(L, errorFuncRef);
                if (state.LoadString(chunk, chunkName) != KeraLua.LuaStatus.OK) ThrowExceptionFromError(oldTop);
                if (env != null)
                {
                    LuaDLL.Lua.lua_getref(L, env.luaReference);
                    state.SetUpValue(-2, 1);
                }

                if (state.PCall(0, -1, errFunc) != KeraLua.LuaStatus.OK) ThrowExceptionFromError(oldTop);
                var results = new object[state.GetTop() - errFunc];
                for (var i = 0; i < results.Length; i++)
                {
                    results[i] = translator.GetObject(L, errFunc + 1 + i, typeof(object));
                }

                state.SetTop(oldTop);
                return results;
            }
        }

        /// <summary>Takes the error message on top, puts the stack back to oldTop and throws it.</summary>
        public void ThrowExceptionFromError(int oldTop)
        {
            var state = KLua.FromIntPtr(L);
            var message = state.ToString(-1) ?? "Unknown Lua error";
            state.SetTop(oldTop);
            throw new LuaException(message);
        }

        public void Dispose()
        {
            ObjectTranslatorPool.Instance.Remove(L);
            nlua.Dispose();
        }
    }

    public class LuaException : Exception
    {
        public LuaException(string message) : base(message)
        {
        }
    }
}
