using System.IO;
using UnityEngine;
using XLua;

/// <summary>
/// Owns the game's one LuaEnv: made on first use, it loads the Lua side from the lua folder beside
/// the game's data and runs its Main script, which defines the globals C# reads (CSharpProxy, ...).
/// </summary>
public class XLuaManager : MonoSingleton<XLuaManager>
{
    private static LuaEnv _luaEnv;

    protected override void Init()
    {
        if (_luaEnv != null) return;

        _luaEnv = new LuaEnv();
        var luaPath = Path.Combine(Application.dataPath, "lua").Replace('\\', '/');
        _luaEnv.DoString($"package.path = '{luaPath}/?.lua;' .. package.path", "XLuaManager");
        _luaEnv.DoString("require 'Main'", "XLuaManager");
    }

    public LuaEnv GetLuaEnv()
    {
        return _luaEnv;
    }
}
