/*
 * A static constructor adds an initer to LuaEnv, and that initer gives each environment's
 * ObjectTranslator delayed wrap loaders for GameLaunch, AddQQTool and SystemConfig, plus bridge
 * creators that let Lua tables stand in for IBattleProxy and IMainProxy.
 */
using System;
using XLua;
using ImmortalSword.XLua.Interface;

namespace XLua.CSObjectWrap
{
    /// <summary>
    /// Joins the generated wraps and interface bridges to each LuaEnv (the register xLua generates).
    /// </summary>
    public class XLua_Gen_Initer_Register__
    {
        static void wrapInit0(LuaEnv luaenv, ObjectTranslator translator)
        {
            translator.DelayWrapLoader(typeof(GameLaunch), GameLaunchWrap.__Register);
            translator.DelayWrapLoader(typeof(AddQQTool), AddQQToolWrap.__Register);
            translator.DelayWrapLoader(typeof(ImmortalSword.XLua.Data.SystemConfig), ImmortalSwordXLuaDataSystemConfigWrap.__Register);
        }

        static void Init(LuaEnv luaenv, ObjectTranslator translator)
        {
            wrapInit0(luaenv, translator);
            translator.AddInterfaceBridgeCreator(typeof(IBattleProxy), ImmortalSwordXLuaInterfaceIBattleProxyBridge.__Create);
            translator.AddInterfaceBridgeCreator(typeof(IMainProxy), ImmortalSwordXLuaInterfaceIMainProxyBridge.__Create);
        }

        /// <summary>
        /// A static constructor runs once per domain, so Init is added to LuaEnv only a single
        /// time.
        /// </summary>
        static XLua_Gen_Initer_Register__()
        {
            XLua.LuaEnv.AddIniter(Init);
        }
    }
}
