using Native;
using UnityEngine;

/// <summary>
/// The boot scene's script: brings up the device bridge (NativeApi, kept across scenes) and the Lua
/// side (XLuaManager runs its Main), launches Lua and tells the device that the launch is over.
/// </summary>
public class GameLaunch : MonoBehaviour
{
    private void Start()
    {
        _ = NativeApi.Instance;
        MonoSingleton<XLuaManager>.Instance.GetLuaEnv().DoString("Main.Launch()", "GameLaunch");
        NativeApi.UnityLaunchOver();
    }
}
