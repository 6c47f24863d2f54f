/*
 * Static entry points that Lua calls to drive the battle, mostly thin forwards to BattleSystem and
 * to its Immortal, MonsterLegion and TimeController. Many check that their target exists and
 * otherwise return quietly or return a zero value, so they can run before the battle scene is
 * initialized. Integer flags from Lua count as true when nonzero. The spawn calls log exceptions
 * instead of letting them propagate.
 */
using UnityEngine;
using ImmortalSword.Battle;
using ImmortalSword.Battle.Enemy;
using ImmortalSword.Battle.Player;
using ImmortalSword.Battle.Player.Rune;

namespace ImmortalSword.LuaApi
{
    [global::XLua.LuaCallCSharp]
    public static class LuaBattle
    {
        public static void Initial()
        {
            BattleSystem.Initial();
        }

        public static void OnLogin()
        {
            BattleSystem.OnLogin();
        }
        
        public static void OnLogout()
        {
            BattleSystem.OnLogout();
        }

        /// <summary>
        /// Runs both BattleSystem steps in the order they need: init, then start.
        /// </summary>
        public static void GameStart()
        {
            BattleSystem.GameInit();
            BattleSystem.GameStart();
        }

        public static void GameStop()
        {
            BattleSystem.GameRelease();
        }

        /// <summary>
        /// Returns the screen position of a legion cell, or zero when there is no legion or main
        /// camera; the Vector3 from WorldToScreenPoint is narrowed to x and y.
        /// </summary>
        public static Vector2 CellScreenPosition(int ln, int col, int size)
        {
            MonsterLegion legion = BattleSystem.MonsterLegion;
            if (legion == null)
                return Vector2.zero;
            Camera camera = Camera.main;
            if (camera == null)
                return Vector2.zero;

            Vector2 pos = legion.CellPosition(ln, col, size);
            return camera.WorldToScreenPoint(pos);
        }

        public static void SetUnitActive(int ln, int col, int active)
        {
            MonsterLegion legion = BattleSystem.MonsterLegion;
            if (legion == null)
                return;
            // A nonzero active value means true.
            legion.SetUnitActive(ln, col, active != 0);
        }

        public static void RecycleSwordImmediately()
        {
            Immortal immortal = BattleSystem.Immortal;
            // Unity's bool conversion treats a destroyed Immortal as missing.
            if (immortal) 
                immortal.RecycleAll();
        }

        /// <summary>
        /// Takes a value and an hp for each of six columns, col0 to col5 paired with hp0 to hp5.
        /// </summary>
        public static void SpawnNewLine(uint col0, int hp0, uint col1, int hp1, uint col2, int hp2,
            uint col3, int hp3, uint col4, int hp4, uint col5, int hp5)
        {
            MonsterLegion legion = BattleSystem.MonsterLegion;
            if (!legion)
                return;

            try
            {
                legion.SpawnNewLine(col0, hp0, col1, hp1,
                    col2, hp2, col3, hp3, col4, hp4, col5, hp5);
            }
            catch (System.Exception e)
            {
                // The error is logged with its stack trace and is not rethrown to the caller.
                Debug.LogError(e.Message + "\n" + e.StackTrace);
            }
        }

        public static void SpawnBrokenLine(int easeLn, uint col0, int hp0, uint col1, int hp1, uint col2, 
            int hp2, uint col3, int hp3, uint col4, int hp4, uint col5, int hp5)
        {
            MonsterLegion legion = BattleSystem.MonsterLegion;
            if (!legion)
                return;
            try
            {
                // easeLn is passed through unchanged along with the six column and hp pairs.
                legion.SpawnBrokenLine(easeLn, col0, hp0, col1, hp1,
                    col2, hp2, col3, hp3, col4, hp4, col5, hp5);
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.Message + "\n" + e.StackTrace);
            }
        }

        public static void GameOver(int win)
        {
            BattleSystem.GameOver(win != 0);
        }

        public static void GameRevive(int retreatLines)
        {
            BattleSystem.GameRevive(retreatLines);
        }

        public static void GamePause()
        {
            BattleSystem.GamePause();
        }

        public static void GameResume()
        {
            BattleSystem.GameResume();
        }

        public static int GetMonsterCount()
        {
            MonsterLegion legion = BattleSystem.MonsterLegion;
            return legion ? legion.MonsterCount : 0;
        }

        public static void ResetMonsterLegionPosition()
        {
            MonsterLegion legion = BattleSystem.MonsterLegion;
            if (legion)
                legion.ResetPosition();
        }

        public static void UpdateHeroModel()
        {
            Immortal immortal = BattleSystem.Immortal;
            if (immortal)
                immortal.UpdateModel();
        }

        public static void AddRune(uint id0, int sword0,
            uint id1, int sword1,
            uint id2, int sword2)
        {
            Immortal immortal = BattleSystem.Immortal;
            if (!immortal) return;
            
            // An id of zero leaves that slot unused; each sword value is passed one lower, e.g. 3
            // becomes 2.
            if (id0 > 0) immortal.AddRune(id0, sword0 - 1);
            if (id1 > 0) immortal.AddRune(id1, sword1 - 1);
            if (id2 > 0) immortal.AddRune(id2, sword2 - 1);
        }

        public static void SetRuneUsableTimes(uint id, int times)
        {
            Immortal immortal = BattleSystem.Immortal;
            if (immortal) 
                immortal.SetRuneUsableTimes(id, times);
        }

        public static void CastRune(uint id)
        {
            Immortal immortal = BattleSystem.Immortal;
            if (immortal)
                immortal.CastRune(id);
        }

        /// <summary>
        /// 继续发动技能
        /// </summary>
        public static void ContinueRune()
        {
            Immortal immortal = BattleSystem.Immortal;
            if (immortal)
                immortal.ContinueRuneCast();
        }

        /// <summary>
        /// 延时击中时间，以及游戏时间流速比例
        /// 用于寂灭
        /// </summary>
        public static void InitTimeConfig(float delayScaleTime, float gameTimeScale)
        {
            // Unlike BattleSystem.InitTimeConfig, this does nothing when no TimeController has
            // been assigned yet.
            TimeController controller = BattleSystem.TimeController;
            if (controller != null)
                controller.SetTimeConfig(delayScaleTime, gameTimeScale);
        }

        public static void SetImmortalRecycleTimeConfig(float timeScale)
        {
            TimeController controller = BattleSystem.TimeController;
            if (controller != null)
                controller.SetRecallTimeConfig(timeScale);
        }

        public static void BattleAddSwords(int count)
        {
            // Needs BattleSystem.Initial to have run with an Immortal in the scene.
            BattleSystem.Immortal.AddSwords(count);
        }
    }
}
