// Replacement for xLua's LuaBase and LuaTable (this machine has no xLua): a registry reference to a Lua
// value; LuaTable reads fields (by key or dotted path) converted to the asked C# type.
using System;
using KLua = KeraLua.Lua;

namespace XLua
{
    public abstract class LuaBase : IDisposable
    {
        protected readonly LuaEnv luaEnv;
        protected internal readonly int luaReference;
        private bool disposed;

        protected LuaBase(int reference, LuaEnv luaenv)
        {
            luaReference = reference;
            luaEnv = luaenv;
        }

        /// <summary>
        /// This stub has no finalizer, so a LuaBase that is never disposed keeps its registry
        /// reference. xLua's finalizer queues that release instead.
        /// </summary>
        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            KLua.FromIntPtr(luaEnv.L).Unref(KeraLua.LuaRegistry.Index, luaReference);
        }
    }

    public class LuaTable : LuaBase
    {
        public LuaTable(int reference, LuaEnv luaenv) : base(reference, luaenv)
        {
        }

        public T Get<T>(string key) => GetInPath<T>(new[] { key });

        public T GetInPath<T>(string path) => GetInPath<T>(path.Split('.'));

        private T GetInPath<T>(string[] keys)
        {
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.L;
                var state = KLua.FromIntPtr(L);
                var oldTop = state.GetTop();
                LuaDLL.Lua.lua_getref(L, luaReference);
                foreach (var key in keys)
                {
                    if (state.IsNil(-1))
                    {
                        state.SetTop(oldTop);
                        return default;
                    }

                    state.PushString(key);
                    if (LuaDLL.Lua.xlua_pgettable(L, -2) != 0) luaEnv.ThrowExceptionFromError(oldTop);
                    state.Remove(-2);
                }

                try
                {
                    return (T)luaEnv.translator.GetObject(L, -1, typeof(T));
                }
                finally
                {
                    state.SetTop(oldTop);
                }
            }
        }
    }
}
