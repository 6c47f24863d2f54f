// The host's part (this machine has no Unity): it applies the project settings, builds what the boot scene
// holds, then loads the battle scene and runs the engine stand-in's frame loop at 60 fps, as the Unity
// player would, while playing the player (Player). Debug.Log output goes to the console: the game's own
// lines, the Lua side's "[Lua] ..." lines, and "[Host] ..." lines for what the host sees on the board.
using System.Collections.Generic;
using ImmortalSword.Battle;
using ImmortalSword.Battle.Enemy;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        private const float FrameTime = 1f / 60f;
        private const float TimeLimit = 600f; // seconds of play before the host gives up

        public static void Main()
        {
            BattleScene.ApplyProjectSettings();

            // The boot scene: one object with the GameLaunch script, which brings up the device bridge and the Lua side.
            new GameObject("GameLaunch").AddComponent<GameLaunch>();
            EngineLoop.Run(1f, FrameTime);

            // The battle scene: its Initializer hands over to the Lua side, which starts the battle.
            BattleScene.AddAssets();
            EngineLoop.LoadScene("Battle", BattleScene.Build);
            Debug.Log($"[Host] the device bridge NativeApi {(GameObject.Find("NativeApi") ? "is kept" : "is missing")} in the battle " +
                      $"scene; the device got: {string.Join(", ", AndroidStandIn.Calls)}");

            var player = new Player();
            var board = new BoardWatcher();
            var seconds = 0f;
            int? result = null;
            while (result == null && seconds < TimeLimit)
            {
                player.Play();
                EngineLoop.Frame(FrameTime);
                seconds += FrameTime;
                board.Watch();
                result = BattleResult();
            }

            // A last second for what the end sets going.
            EngineLoop.Run(1f, FrameTime);
            var ending = result == null ? $"still undecided after {TimeLimit:0} s" : result == 1 ? "won" : "lost";
            Debug.Log($"[Host] the stage is {ending}: {player.Rounds} player rounds in {seconds:0} s, " +
                      $"{BattleSystem.MonsterLegion.MonsterCount} monsters left");
        }

        /// <summary>What BattleSystem reported to the Lua side at game over (1 win, 0 loss); null before.</summary>
        private static int? BattleResult()
        {
            var lua = MonoSingleton<XLuaManager>.Instance.GetLuaEnv();
            var value = lua.DoString("return CSharpProxy.BattleProxy.result", "Host")[0];
            return value == null ? null : System.Convert.ToInt32(value);
        }
    }

    /// <summary>Prints the units that come onto the board, the hits they take and their deaths.</summary>
    public class BoardWatcher
    {
        private readonly Dictionary<Unit, int> _hp = new Dictionary<Unit, int>();

        public void Watch()
        {
            var seen = new HashSet<Unit>();
            foreach (var unit in Object.FindObjectsOfType<Unit>())
            {
                // Units off the board (in their pool) have no line.
                if (unit.Line < 0) continue;
                seen.Add(unit);
                var hp = unit.Hp;
                if (!_hp.TryGetValue(unit, out var last))
                {
                    Debug.Log($"[Host] {Name(unit)} comes onto the board" + (unit is MonsterUnit ? $" with hp {hp}" : ""));
                }
                else if (hp < last)
                {
                    Debug.Log($"[Host] {Name(unit)} hit for {last - hp}, hp left {hp}" + (hp == 0 ? ": it dies" : ""));
                }
                else if (hp > last)
                {
                    Debug.Log($"[Host] {Name(unit)} heals {hp - last}, hp {hp}");
                }

                _hp[unit] = hp;
            }

            foreach (var unit in new List<Unit>(_hp.Keys))
            {
                if (seen.Contains(unit)) continue;
                if (unit is PropUnit) Debug.Log($"[Host] prop {unit.CommonId} is gone");
                _hp.Remove(unit);
            }
        }

        private static string Name(Unit unit)
        {
            return $"{(unit is PropUnit ? "prop" : "monster")} {unit.CommonId} at line {unit.Line} col {unit.Column}";
        }
    }
}
