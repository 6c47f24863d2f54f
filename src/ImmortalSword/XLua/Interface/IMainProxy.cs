/*
 * Interface marked for XLua so that C# code can call a Lua implementation of OnApplicationPause.
 */
using XLua;

namespace ImmortalSword.XLua.Interface
{
    [CSharpCallLua]
    public interface IMainProxy
    {
        void OnApplicationPause(bool pauseStatus);
    }
}
