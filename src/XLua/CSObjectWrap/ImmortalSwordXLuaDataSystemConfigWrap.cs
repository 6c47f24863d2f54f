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

namespace XLua.CSObjectWrap
{
    using Utils = XLua.Utils;
    public class ImmortalSwordXLuaDataSystemConfigWrap 
    {
		public static void __Register(RealStatePtr L)
        {
			ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
			System.Type type = typeof(ImmortalSword.XLua.Data.SystemConfig);
			Utils.BeginObjectRegister(type, L, translator, 0, 0, 2, 2);
			
			
			
			Utils.RegisterFunc(L, Utils.GETTER_IDX, "behead_amount", _g_get_behead_amount);
            Utils.RegisterFunc(L, Utils.GETTER_IDX, "behead_param", _g_get_behead_param);
			
			Utils.RegisterFunc(L, Utils.SETTER_IDX, "behead_amount", _s_set_behead_amount);
            Utils.RegisterFunc(L, Utils.SETTER_IDX, "behead_param", _s_set_behead_param);
			
			Utils.EndObjectRegister(type, L, translator, null, null,
			    null, null, null);

		    Utils.BeginClassRegister(type, L, __CreateInstance, 1, 0, 0);
			
			Utils.EndClassRegister(type, L, translator);
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int __CreateInstance(RealStatePtr L)
        {
            
			try {
				ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
			
                if(LuaAPI.lua_gettop(L) == 1)
                {
                    
                    ImmortalSword.XLua.Data.SystemConfig gen_ret = new ImmortalSword.XLua.Data.SystemConfig();
                    translator.Push(L, gen_ret);
                    return 1;
                }
                
            } catch(System.Exception gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
            }
            return LuaAPI.luaL_error(L, "invalid arguments to ImmortalSword.XLua.Data.SystemConfig constructor!");
            
        }
        
		
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int _g_get_behead_amount(RealStatePtr L)
        {
		    try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
			
                ImmortalSword.XLua.Data.SystemConfig gen_to_be_invoked = (ImmortalSword.XLua.Data.SystemConfig)translator.FastGetCSObj(L, 1);
            
			
                LuaAPI.xlua_pushinteger(L, gen_to_be_invoked.behead_amount);
            
            } catch(System.Exception gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
            }
            return 1;
        }
        
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int _g_get_behead_param(RealStatePtr L)
        {
		    try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
			
                ImmortalSword.XLua.Data.SystemConfig gen_to_be_invoked = (ImmortalSword.XLua.Data.SystemConfig)translator.FastGetCSObj(L, 1);
            
			
                LuaAPI.lua_pushnumber(L, gen_to_be_invoked.behead_param);
            
            } catch(System.Exception gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
            }
            return 1;
        }
        
		
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int _s_set_behead_amount(RealStatePtr L)
        {
		    try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find (L);
			
                ImmortalSword.XLua.Data.SystemConfig gen_to_be_invoked = (ImmortalSword.XLua.Data.SystemConfig)translator.FastGetCSObj(L, 1);
                gen_to_be_invoked.behead_amount = LuaAPI.xlua_tointeger(L, 2);
            
            } catch(System.Exception gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
            }
            return 0;
        }
        
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int _s_set_behead_param(RealStatePtr L)
        {
		    try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find (L);
			
                ImmortalSword.XLua.Data.SystemConfig gen_to_be_invoked = (ImmortalSword.XLua.Data.SystemConfig)translator.FastGetCSObj(L, 1);
                gen_to_be_invoked.behead_param = (float)LuaAPI.lua_tonumber(L, 2);
            
            } catch(System.Exception gen_e) {
                return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
            }
            return 0;
        }
        
		
		
		
		
    }
    
}
