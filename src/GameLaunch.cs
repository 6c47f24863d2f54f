using UnityEngine;

/// <summary>
/// The boot scene's script: brings up the Lua side (XLuaManager runs its Main) and launches it.
/// </summary>
public class GameLaunch : MonoBehaviour
{
    private void Start()
    {
        MonoSingleton<XLuaManager>.Instance.GetLuaEnv().DoString("Main.Launch()", "GameLaunch");
    }
}
