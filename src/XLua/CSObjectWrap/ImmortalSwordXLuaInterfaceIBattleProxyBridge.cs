#if USE_UNI_LUA
using LuaAPI = UniLua.Lua;
using RealStatePtr = UniLua.ILuaState;
using LuaCSFunction = UniLua.CSharpFunctionDelegate;
#else
using LuaAPI = XLua.LuaDLL.Lua;
using RealStatePtr = System.IntPtr;
using LuaCSFunction = XLua.LuaDLL.lua_CSFunction;
#endif

using XLua;
using ImmortalSword.XLua.Interface;


namespace XLua.CSObjectWrap
{
    public class ImmortalSwordXLuaInterfaceIBattleProxyBridge : LuaBase, IBattleProxy
    {
        public static LuaBase __Create(int reference, LuaEnv luaenv)
        {
            return new ImmortalSwordXLuaInterfaceIBattleProxyBridge(reference, luaenv);
        }
        
        public ImmortalSwordXLuaInterfaceIBattleProxyBridge(int reference, LuaEnv luaenv) : base(reference, luaenv)
        {
        }
        
        void IBattleProxy.Initial()
        {
            lock (luaEnv.luaEnvLock)
            {
                RealStatePtr L = luaEnv.L;
                int errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "Initial");
                
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                
                if (!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.xlua_pushasciistring(L, "no such function Initial");
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                if (LuaAPI.lua_pcall(L, 1, 0, errFunc) != 0)
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                LuaAPI.lua_settop(L, errFunc - 1);
            }
        }
        
        void IBattleProxy.Release()
        {
            lock (luaEnv.luaEnvLock)
            {
                RealStatePtr L = luaEnv.L;
                int errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "Release");
                
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                
                if (!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.xlua_pushasciistring(L, "no such function Release");
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                if (LuaAPI.lua_pcall(L, 1, 0, errFunc) != 0)
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                LuaAPI.lua_settop(L, errFunc - 1);
            }
        }
        
        void IBattleProxy.OnGameInit()
        {
            lock (luaEnv.luaEnvLock)
            {
                RealStatePtr L = luaEnv.L;
                int errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "OnGameInit");
                
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                
                if (!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.xlua_pushasciistring(L, "no such function OnGameInit");
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                if (LuaAPI.lua_pcall(L, 1, 0, errFunc) != 0)
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                LuaAPI.lua_settop(L, errFunc - 1);
            }
        }
        
        void IBattleProxy.OnGameStart()
        {
            lock (luaEnv.luaEnvLock)
            {
                RealStatePtr L = luaEnv.L;
                int errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "OnGameStart");
                
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                
                if (!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.xlua_pushasciistring(L, "no such function OnGameStart");
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                if (LuaAPI.lua_pcall(L, 1, 0, errFunc) != 0)
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                LuaAPI.lua_settop(L, errFunc - 1);
            }
        }
        
        void IBattleProxy.OnPlayerRoundStart()
        {
            lock (luaEnv.luaEnvLock)
            {
                RealStatePtr L = luaEnv.L;
                int errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "OnPlayerRoundStart");
                
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                
                if (!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.xlua_pushasciistring(L, "no such function OnPlayerRoundStart");
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                if (LuaAPI.lua_pcall(L, 1, 0, errFunc) != 0)
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                LuaAPI.lua_settop(L, errFunc - 1);
            }
        }
        
        void IBattleProxy.OnNextRound(int tailLn, int col0, int col1, int col2, int col3, int col4, int col5)
        {
            lock (luaEnv.luaEnvLock)
            {
                RealStatePtr L = luaEnv.L;
                int errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "OnNextRound");
                
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                
                if (!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.xlua_pushasciistring(L, "no such function OnNextRound");
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                LuaAPI.xlua_pushinteger(L, tailLn);
                LuaAPI.xlua_pushinteger(L, col0);
                LuaAPI.xlua_pushinteger(L, col1);
                LuaAPI.xlua_pushinteger(L, col2);
                LuaAPI.xlua_pushinteger(L, col3);
                LuaAPI.xlua_pushinteger(L, col4);
                LuaAPI.xlua_pushinteger(L, col5);
                
                if (LuaAPI.lua_pcall(L, 8, 0, errFunc) != 0)
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                LuaAPI.lua_settop(L, errFunc - 1);
            }
        }
        
        void IBattleProxy.OnSkipRound()
        {
            lock (luaEnv.luaEnvLock)
            {
                RealStatePtr L = luaEnv.L;
                int errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "OnSkipRound");
                
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                
                if (!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.xlua_pushasciistring(L, "no such function OnSkipRound");
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                if (LuaAPI.lua_pcall(L, 1, 0, errFunc) != 0)
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                LuaAPI.lua_settop(L, errFunc - 1);
            }
        }
        
        void IBattleProxy.OnMoveComplete(bool isAlert)
        {
            lock (luaEnv.luaEnvLock)
            {
                RealStatePtr L = luaEnv.L;
                int errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "OnMoveComplete");
                
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                
                if (!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.xlua_pushasciistring(L, "no such function OnMoveComplete");
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                LuaAPI.lua_pushboolean(L, isAlert);
                
                if (LuaAPI.lua_pcall(L, 2, 0, errFunc) != 0)
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                LuaAPI.lua_settop(L, errFunc - 1);
            }
        }
        
        void IBattleProxy.OnGameOver(int win)
        {
            lock (luaEnv.luaEnvLock)
            {
                RealStatePtr L = luaEnv.L;
                int errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "OnGameOver");
                
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                
                if (!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.xlua_pushasciistring(L, "no such function OnGameOver");
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                LuaAPI.xlua_pushinteger(L, win);
                
                if (LuaAPI.lua_pcall(L, 2, 0, errFunc) != 0)
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                LuaAPI.lua_settop(L, errFunc - 1);
            }
        }
        
        void IBattleProxy.OnGameRelease()
        {
            lock (luaEnv.luaEnvLock)
            {
                RealStatePtr L = luaEnv.L;
                int errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "OnGameRelease");
                
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                
                if (!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.xlua_pushasciistring(L, "no such function OnGameRelease");
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                if (LuaAPI.lua_pcall(L, 1, 0, errFunc) != 0)
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                LuaAPI.lua_settop(L, errFunc - 1);
            }
        }
        
        void IBattleProxy.OnUnitHit(int type)
        {
            lock (luaEnv.luaEnvLock)
            {
                RealStatePtr L = luaEnv.L;
                int errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "OnUnitHit");
                
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                
                if (!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.xlua_pushasciistring(L, "no such function OnUnitHit");
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                LuaAPI.xlua_pushinteger(L, type);
                
                if (LuaAPI.lua_pcall(L, 2, 0, errFunc) != 0)
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                LuaAPI.lua_settop(L, errFunc - 1);
            }
        }
        
        void IBattleProxy.OnMonsterDead(uint id, float x, float y, int playerKill)
        {
            lock (luaEnv.luaEnvLock)
            {
                RealStatePtr L = luaEnv.L;
                int errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "OnMonsterDead");
                
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                
                if (!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.xlua_pushasciistring(L, "no such function OnMonsterDead");
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                LuaAPI.xlua_pushuint(L, id);
                LuaAPI.lua_pushnumber(L, x);
                LuaAPI.lua_pushnumber(L, y);
                LuaAPI.xlua_pushinteger(L, playerKill);
                
                if (LuaAPI.lua_pcall(L, 5, 0, errFunc) != 0)
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                LuaAPI.lua_settop(L, errFunc - 1);
            }
        }
        
        void IBattleProxy.OnLegionRetreat(int lines)
        {
            lock (luaEnv.luaEnvLock)
            {
                RealStatePtr L = luaEnv.L;
                int errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "OnLegionRetreat");
                
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                
                if (!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.xlua_pushasciistring(L, "no such function OnLegionRetreat");
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                LuaAPI.xlua_pushinteger(L, lines);
                
                if (LuaAPI.lua_pcall(L, 2, 0, errFunc) != 0)
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                LuaAPI.lua_settop(L, errFunc - 1);
            }
        }
        
        void IBattleProxy.OnAddSword()
        {
            lock (luaEnv.luaEnvLock)
            {
                RealStatePtr L = luaEnv.L;
                int errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "OnAddSword");
                
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                
                if (!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.xlua_pushasciistring(L, "no such function OnAddSword");
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                if (LuaAPI.lua_pcall(L, 1, 0, errFunc) != 0)
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                LuaAPI.lua_settop(L, errFunc - 1);
            }
        }
        
        void IBattleProxy.OnSplitSword()
        {
            lock (luaEnv.luaEnvLock)
            {
                RealStatePtr L = luaEnv.L;
                int errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "OnSplitSword");
                
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                
                if (!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.xlua_pushasciistring(L, "no such function OnSplitSword");
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                if (LuaAPI.lua_pcall(L, 1, 0, errFunc) != 0)
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                LuaAPI.lua_settop(L, errFunc - 1);
            }
        }
        
        void IBattleProxy.OnEmitStart()
        {
            lock (luaEnv.luaEnvLock)
            {
                RealStatePtr L = luaEnv.L;
                int errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "OnEmitStart");
                
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                
                if (!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.xlua_pushasciistring(L, "no such function OnEmitStart");
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                if (LuaAPI.lua_pcall(L, 1, 0, errFunc) != 0)
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                LuaAPI.lua_settop(L, errFunc - 1);
            }
        }
        
        void IBattleProxy.DisplayRune(uint id)
        {
            lock (luaEnv.luaEnvLock)
            {
                RealStatePtr L = luaEnv.L;
                int errFunc = LuaAPI.load_error_func(L, luaEnv.errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushasciistring(L, "DisplayRune");
                
                if (0 != LuaAPI.xlua_pgettable(L, -2))
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                
                if (!LuaAPI.lua_isfunction(L, -1))
                {
                    LuaAPI.xlua_pushasciistring(L, "no such function DisplayRune");
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                LuaAPI.lua_pushvalue(L, -2);
                LuaAPI.lua_remove(L, -3);
                LuaAPI.xlua_pushuint(L, id);
                
                if (LuaAPI.lua_pcall(L, 2, 0, errFunc) != 0)
                {
                    luaEnv.ThrowExceptionFromError(errFunc - 1);
                }
                LuaAPI.lua_settop(L, errFunc - 1);
            }
        }
        
    }
    
}
