/*
 * Lua-visible component that only stores two integers; Start and Update are empty.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Events;
using XLua;

[LuaCallCSharp]
public class BattleTool : MonoBehaviour {
    public int x;
    public int y;
    void Start () {
    }

    void Update () {
        
    }
}
