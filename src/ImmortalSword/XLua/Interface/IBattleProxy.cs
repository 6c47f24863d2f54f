/*
 * Battle event hooks that C# calls on a Lua-side implementation, bound through the XLua
 * CSharpCallLua attribute; they cover setup and release, game and round lifecycle, unit hits,
 * monster deaths, legion retreats and sword events.
 */
using XLua;

namespace ImmortalSword.XLua.Interface {
    [CSharpCallLua]
    public interface IBattleProxy {
        void Initial();
        void Release();

        void OnGameInit();
        void OnGameStart();

        void OnPlayerRoundStart();

        void OnNextRound(int tailLn, int col0, int col1, int col2, int col3, int col4, int col5);
		void OnSkipRound();
        void OnMoveComplete(bool isAlert);
        void OnGameOver(int win);
        void OnGameRelease();

        void OnUnitHit(int type);
        void OnMonsterDead(uint id, float x, float y, int playerKill);
        void OnLegionRetreat(int lines);

        void OnAddSword();
		void OnSplitSword();

		void OnEmitStart();

		void DisplayRune(uint id);
    }
}
