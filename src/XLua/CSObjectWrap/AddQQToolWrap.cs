/*
 * Exposes AddQQTool to Lua through xLua, registering no instance members, a constructor and the
 * static joinQQGroup. Each callback turns C# exceptions into Lua errors.
 */
using System;
using XLua;

namespace XLua.CSObjectWrap
{
	public class AddQQToolWrap
	{
		public static void __Register(IntPtr L)
		{
			ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
			Type type = typeof(AddQQTool);
			Utils.BeginObjectRegister(type, L, translator, 0, 0, 0, 0, -1);
			Utils.EndObjectRegister(type, L, translator, null, null, null, null, null);
			Utils.BeginClassRegister(type, L, __CreateInstance, 2, 0, 0);
			Utils.RegisterFunc(L, -4, "joinQQGroup", _m_joinQQGroup_xlua_st_);
			Utils.EndClassRegister(type, L, translator);
		}

		[MonoPInvokeCallback(typeof(XLua.LuaDLL.lua_CSFunction))]
		private static int __CreateInstance(IntPtr L)
		{
			try
			{
				ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
				// An instance is built only when the Lua stack holds exactly one value; any other
				// count falls through to the invalid-arguments error.
				if (XLua.LuaDLL.Lua.lua_gettop(L) == 1)
				{
					AddQQTool instance = new AddQQTool();
					translator.Push(L, instance);
					return 1;
				}
			}
			catch (Exception e)
			{
				// The Lua error message carries the exception text.
				return XLua.LuaDLL.Lua.luaL_error(L, "c# exception:" + e);
			}
			return XLua.LuaDLL.Lua.luaL_error(L, "invalid arguments to AddQQTool constructor!");
		}

		[MonoPInvokeCallback(typeof(XLua.LuaDLL.lua_CSFunction))]
		private static int _m_joinQQGroup_xlua_st_(IntPtr L)
		{
			try
			{
				AddQQTool.joinQQGroup();
				// Zero means no results are pushed back to Lua.
				return 0;
			}
			catch (Exception e)
			{
				return XLua.LuaDLL.Lua.luaL_error(L, "c# exception:" + e);
			}
		}
	}
}
