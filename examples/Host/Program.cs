// The host's part (this machine has no Unity): it builds what the boot scene holds, then runs the engine
// stand-in's frame loop, as the Unity player would. Debug.Log output goes to the console.
using UnityEngine;

namespace Host
{
    public static class Program
    {
        private const float FrameTime = 1f / 60f;

        public static void Main()
        {
            // The boot scene: one object with the GameLaunch script, which brings up the Lua side.
            new GameObject("GameLaunch").AddComponent<GameLaunch>();
            EngineLoop.Run(1f, FrameTime);
        }
    }
}
