using System;
using Host;
using ImmortalSword.Battle;
using UnityEngine;
using XLua;

namespace ImmortalSword.Tests
{
    /// <summary>Tests that run in the battle scene, built by the same code the host uses.</summary>
    public abstract class BattleSceneTest : SceneTest
    {
        protected const float FrameTime = 1f / 60f;

        protected static LuaEnv Lua => MonoSingleton<XLuaManager>.Instance.GetLuaEnv();

        /// <summary>Loads the battle scene and runs until the first player round waits for the aim.</summary>
        protected static void StartBattle()
        {
            BattleScene.ApplyProjectSettings();
            BattleScene.AddAssets();
            EngineLoop.LoadScene("Battle", BattleScene.Build);
            if (!RunUntil(AimReady, 10f)) throw new TimeoutException("the first player round did not start");
        }

        /// <summary>Runs frames until done answers true (true), or the seconds run out (false).</summary>
        protected static bool RunUntil(Func<bool> done, float seconds)
        {
            for (var t = 0f; t < seconds; t += FrameTime)
            {
                if (done()) return true;
                EngineLoop.Frame(FrameTime);
            }

            return done();
        }

        /// <summary>A finger held for some frames reach units from the emit point, angle degrees from up (positive left).</summary>
        protected static void Hold(float angle, int frames = 1, float reach = 3f)
        {
            var rad = angle * Mathf.Deg2Rad;
            var world = BattleSystem.Immortal.EmitPoint + new Vector3(-Mathf.Sin(rad), Mathf.Cos(rad), 0f) * reach;
            InputStandIn.Touch(Camera.main.WorldToScreenPoint(world));
            EngineLoop.Run(frames * FrameTime, FrameTime);
        }

        protected static bool AimReady()
        {
            var controller = BattleSystem.Controller;
            return controller && controller.isActiveAndEnabled &&
                   TweenTests.GetField<object>(controller, "_state").ToString() == "ReadyAim";
        }

        /// <summary>Plays player rounds as the host's player does until the stage ends: 1 won, 0 lost.</summary>
        protected static int PlayToTheEnd(float seconds = 300f)
        {
            var player = new Player();
            object result = null;
            RunUntil(() =>
            {
                player.Play();
                result = Lua.DoString("return CSharpProxy.BattleProxy.result")[0];
                return result != null;
            }, seconds);
            return result == null ? -1 : Convert.ToInt32(result);
        }
    }
}
