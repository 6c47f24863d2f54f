#if USE_UNI_LUA
using LuaAPI = UniLua.Lua;
using RealStatePtr = UniLua.ILuaState;
using LuaCSFunction = UniLua.CSharpFunctionDelegate;
#else
using LuaAPI = XLua.LuaDLL.Lua;
using RealStatePtr = System.IntPtr;
using LuaCSFunction = XLua.LuaDLL.lua_CSFunction;
#endif

using System;
using XLua;
using XLua.LuaDLL;


namespace XLua.CSObjectWrap
{
    using Utils = XLua.Utils;
    public class ImmortalSwordXLuaInterfaceIMainProxyBridge : LuaBase, ImmortalSword.XLua.Interface.IMainProxy
    {
        public static LuaBase __Create(int reference, LuaEnv luaenv)
        {
            return new ImmortalSwordXLuaInterfaceIMainProxyBridge(reference, luaenv);
        }
        
        public ImmortalSwordXLuaInterfaceIMainProxyBridge(int reference, LuaEnv luaenv) : base(reference, luaenv)
        {
        }
        
        
        
        void ImmortalSword.XLua.Interface.IMainProxy.OnApplicationPause (bool pauseStatus) {
            IntPtr L = luaEnv.L;
            int errFuncIndex = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
            LuaAPI.lua_getref(L, luaReference);
            LuaAPI.xlua_pushasciistring(L, "OnApplicationPause");
            if (0 != LuaAPI.xlua_pgettable(L, -2))
            {
                luaEnv.ThrowExceptionFromError(errFuncIndex - 1);
            }
            if (!LuaAPI.lua_isfunction(L, -1))
            {
LuaAPI.xlua_pushasciistring(L, "no such function OnApplicationPause");
                luaEnv.ThrowExceptionFromError(errFuncIndex - 1);
            }
            LuaAPI.lua_pushvalue(L, -2);
            LuaAPI.lua_remove(L, -3);
            
            LuaAPI.lua_pushboolean(L, pauseStatus);
            
            
            if (LuaAPI.lua_pcall(L, 2, 0, errFuncIndex) != 0)
                luaEnv.ThrowExceptionFromError(errFuncIndex - 1);
            LuaAPI.lua_settop(L, errFuncIndex - 1);
        }
    }
}
