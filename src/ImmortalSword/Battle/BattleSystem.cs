/*
 * Static hub that connects the battle's scene objects to the Lua layer. Initial finds the single
 * instances the battle needs (arguments, factories, input controller, time controller, monster
 * legion, hero) and the optional Lua proxy, and the other members assume it has run. A game goes
 * through GameInit, then GameStart, then alternating player and monster rounds, and ends with
 * GameOver, an optional GameRevive and finally GameRelease. The _started flag makes the round
 * methods do nothing outside a running game. Most events are forwarded to the Lua proxy only when
 * one exists.
 */
using System;
using UnityEngine;
using SelmeTix.Time;
using ImmortalSword.Battle.Config;
using ImmortalSword.Battle.Player;
using ImmortalSword.Battle.Player.Rune;
using ImmortalSword.Battle.Damage;
using ImmortalSword.Battle.Enemy;
using ImmortalSword.Battle.Buff;
using ImmortalSword.Battle.Enemy.Feature;
using ImmortalSword.Battle.Enemy.Prop;
using ImmortalSword.XLua.Interface;

namespace ImmortalSword.Battle
{
    public static class BattleSystem
    {
        /// <summary>
        /// Music ids handed to Game.AudioPlayer.PlayMusic, one for outside a battle and one for
        /// inside it.
        /// </summary>
        private const uint OutsideBattleMusic = 100001;
        private const uint InsideBattleMusic = 100002;

        private static Camera _camera;
        /// <summary>
        /// Set by SelectMonsterUnit, invoked at most once by OnMonsterSelected and then cleared.
        /// </summary>
        private static Action<Unit> _selectResponse;
        private static FactoryCluster _factoryCluster;
        private static IBattleProxy _luaProxy;
        private static UnityProxy _unityProxy;
        /// <summary>
        /// True from GameStart or GameRevive until GameOver or GameRelease; round methods, pause
        /// and resume check it.
        /// </summary>
        private static bool _started;
        /// <summary>
        /// Handle of the pending ReadyAim timer; zero means none is pending, and the callback
        /// resets it to zero when it fires.
        /// </summary>
        private static uint _readyAimTimeout;
        /// <summary>
        /// Set only at the end of Initial; OnLogout returns early until then.
        /// </summary>
        private static bool _initialized = false;

        public static BattleArgs Args { get; private set; }
        public static Controller Controller { get; private set; }
        public static TimeController TimeController { get; private set; }
        
        /// <summary>
        /// The factory properties read the FactoryCluster found by Initial, so using them before
        /// Initial throws a NullReferenceException.
        /// </summary>
        public static MonsterFactory MonsterFactory { get { return _factoryCluster.Monster; } }
        public static BorderFactory BorderFactory { get { return _factoryCluster.Border; } }
        public static SwordFactory SwordFactory { get { return _factoryCluster.Sword; } }
        public static DamageFactory DamageFactory { get { return _factoryCluster.Damage; } }
        public static FeatureFactory FeatureFactory { get { return _factoryCluster.Feature; } }
        public static PropFactory PropFactory { get { return _factoryCluster.Prop; } }
        public static RuneFactory RuneFactory { get { return _factoryCluster.Rune; } }
        public static BuffFactory BuffFactory { get { return _factoryCluster.Buff; } }
        
        public static MonsterLegion MonsterLegion { get; private set; }
        public static Immortal Immortal { get; private set; }
        public static Transform EffectLayer { get; private set; }
        public static CameraShake CameraShake { get; private set; }
        public static FightingRule FightingRule { get; private set; }

        /// <summary>
        /// Must run before any other member. Each FindObjectOfType returns one active instance of
        /// that type, and later code uses the results without null checks.
        /// </summary>
        public static void Initial()
        {
            _camera = Camera.main;
            CameraShake = _camera.GetComponent<CameraShake>();
            Args = UnityEngine.Object.FindObjectOfType<BattleArgs>();
            _factoryCluster = UnityEngine.Object.FindObjectOfType<FactoryCluster>();
            Controller = UnityEngine.Object.FindObjectOfType<Controller>();
            // Clicks on units reach OnMonsterSelected; input stays inactive until GameInit.
            Controller.OnSelectUnit += OnMonsterSelected;
            Controller.Active = false;
            TimeController = UnityEngine.Object.FindObjectOfType<TimeController>();
            TimeController.Initialize();
            MonsterLegion = UnityEngine.Object.FindObjectOfType<MonsterLegion>();
            Immortal = UnityEngine.Object.FindObjectOfType<Immortal>();
            // FightingRule shares the legion found on the line above, so it must be built after
            // it.
            FightingRule = new FightingRule(MonsterLegion);
            EffectLayer = GameObject.FindGameObjectWithTag("EffectLayer").transform;
            
            _unityProxy = UnityEngine.Object.FindObjectOfType<UnityProxy>();
            // The proxy is fetched only while none is cached, but its Initial runs on every call;
            // if the lookup yields null, every guarded Lua notification below is skipped.
            if (_luaProxy == null)
                _luaProxy = LuaInterfaceHelper.GetBattleProxy();
            if (_luaProxy != null)
                _luaProxy.Initial();

            _initialized = true;
        }

        public static void OnLogin()
        {
            Game.AudioPlayer.PlayMusic(OutsideBattleMusic);
        }

        public static void OnLogout()
        {
            if (!_initialized)
                return;

            // The pending aim timer is cancelled first so it cannot rearm the controller during
            // teardown.
            CancelReadyAim();
            if (_started)
                GameRelease();

            Immortal.Release();
            Game.AudioPlayer.StopMusic();
        }

        /// <summary>
        /// Activates input and prepares units before GameStart; LuaBattle.GameStart calls both, in
        /// that order.
        /// </summary>
        public static void GameInit()
        {
            Controller.Active = true;
            MonsterLegion.OnGameInit();
            Immortal.OnGameInit();
            if (_unityProxy.onInit != null)
                _unityProxy.onInit.Invoke();
            if (_luaProxy != null) 
                _luaProxy.OnGameInit();
        }

        public static void GameStart()
        {
            _started = true;
            // Controller.enabled is separate from Controller.Active: Active follows init and
            // release, while enabled follows start, game over, revive, pause and resume.
            Controller.enabled = true;
            Immortal.OnGameStart();
            MonsterLegion.OnGameStart();
            if (_luaProxy != null) 
                _luaProxy.OnGameStart();
            Game.AudioPlayer.PlayMusic(InsideBattleMusic);
        }

        /// <summary>
        /// One delegate instance is created with the class. It clears the handle before arming aim,
        /// so a later CancelReadyAim does not act on a timer that has already fired.
        /// </summary>
        private static readonly Action OnReadyAimTimeout = () =>
        {
            _readyAimTimeout = 0;
            Controller.ReadyAim();
        };

        private static void DelayReadyAim()
        {
            // Aiming is armed half a second after the player's round begins.
            _readyAimTimeout = Timer.SetTimeout(0.5f, OnReadyAimTimeout);
        }

        private static void CancelReadyAim()
        {
            // Does nothing when no timer is pending.
            if (_readyAimTimeout > 0)
                Timer.CancelTimeout(ref _readyAimTimeout);
        }

        public static void PlayerRoundStart()
        {
            // Ignored outside a running game, for example after GameOver and before GameRevive.
            if (!_started)
                return;

            Immortal.OnRoundStart();
            TimeController.OnRoundStart();
            if (_luaProxy != null) 
                _luaProxy.OnPlayerRoundStart();
            DelayReadyAim();
        }

        public static void MonsterRoundStart()
        {
            if (!_started)
                return;

            TimeController.OnRoundStart();
            MonsterLegion.OnRoundStart();
        }

        public static void EmitStart()
        {
            TimeController.OnEmitStart();
            if (_luaProxy != null) 
                _luaProxy.OnEmitStart();
        }

        /// <summary>
        /// When MonsterLegion.Unfreeze returns true, the tail line layout goes to Lua and the
        /// legion advances. Otherwise Lua is told the round was skipped, and the player's round
        /// starts again at once.
        /// </summary>
        public static void NextRound()
        {
            if (!_started)
                return;

            if (MonsterLegion.Unfreeze())
            {
                int tailLn, col0, col1, col2, col3, col4, col5;
                // Fills the tail line index and six column values, which are passed unchanged to
                // Lua.
                MonsterLegion.TailLineInfo(out tailLn, out col0, out col1, out col2, out col3, out col4, out col5);
                if (_luaProxy != null) 
                    _luaProxy.OnNextRound(tailLn, col0, col1, col2, col3, col4, col5);
                // 下一轮
                MonsterLegion.Advance();
            }
            else
            {
                if (_luaProxy != null)
                    _luaProxy.OnSkipRound();
                // 继续玩家的回合
                PlayerRoundStart();
            }
        }

        public static void OnMoveComplete(bool isAlert)
        {
            if (_luaProxy != null) 
                _luaProxy.OnMoveComplete(isAlert);
        }

        public static void OnAddSword()
        {
            if (_luaProxy != null) 
                _luaProxy.OnAddSword();
        }

        public static void OnSplitSword()
        {
            if (_luaProxy != null) 
                _luaProxy.OnSplitSword();
        }

        public static void OnUnitHit(int type)
        {
            if (_luaProxy != null) 
                _luaProxy.OnUnitHit(type);
        }

        public static void OnMonsterDead(Unit unit, int remains, bool playerKill)
        {
            if (remains == 0)
            {
                // 清完怪物，所有长剑收回
                Immortal.RecycleAll();
            }
            
            // Lua receives the unit's screen position instead of its world position, with
            // playerKill sent as 1 or 0.
            Vector3 screenPos = _camera.WorldToScreenPoint(unit.Position);
            if (_luaProxy != null) 
                _luaProxy.OnMonsterDead(unit.CommonId, screenPos.x, screenPos.y, playerKill ? 1 : 0);
        }

        public static void OnLegionRetreat(int lines)
        {
            if (_luaProxy != null)
                _luaProxy.OnLegionRetreat(lines);
        }

        /// <summary>
        /// typeMask chooses which monsters become selectable; the response fires for the first
        /// click on a selectable unit.
        /// </summary>
        public static void SelectMonsterUnit(int typeMask, Action<Unit> selectResponse)
        {
            _selectResponse = selectResponse;
            MonsterLegion.MarkSelectable(typeMask);
            Controller.ReadySelect();
        }

        private static void OnMonsterSelected(Collider2D collider2d)
        {
            Unit unit = MonsterLegion.GetUnit(collider2d);
            // Clicks on non-units or on unselectable units are ignored, and the selection stays
            // armed.
            if (unit == null || !unit.Selectable)
                return;

            if (_selectResponse != null)
                _selectResponse(unit);
            // Cleared after one use, and selectability is removed, so later clicks do nothing
            // until SelectMonsterUnit is called again.
            _selectResponse = null;
            MonsterLegion.ClearSelectable();
        }

        public static void DisplayRune(uint id)
        {
            _luaProxy.DisplayRune(id);
        }

        /// <summary>
        /// Casting cancels the pending auto-aim and disables input until OnRuneCompleted rearms
        /// aiming or hands over to the monster round.
        /// </summary>
        public static void OnRuneCasted()
        {
            CancelReadyAim();
            Controller.Disable();
        }

        public static void OnRuneCompleted()
        {
            // 如果怪物全部死了，则进入怪物回合阶段
            if (MonsterLegion.MonsterCount > 0)
                Controller.ReadyAim();
            else
                MonsterRoundStart();
        }

        /// <summary>
        /// Units are only notified here, not torn down; GameRelease does the teardown, which lets
        /// GameRevive continue from this state.
        /// </summary>
        public static void GameOver(bool win)
        {
            Debug.Log(string.Format("GameOver, win = {0}", win));
            _started = false;
            Controller.enabled = false;
            MonsterLegion.OnGameOver();
            Immortal.OnGameOver();
            if (_luaProxy != null) 
                _luaProxy.OnGameOver(win ? 1 : 0);
            Game.AudioPlayer.PlayGameOver(win);
        }

        /// <summary>
        /// Pushes the legion back by retreatLines and re-enables input without running GameInit or
        /// GameStart again.
        /// </summary>
        public static void GameRevive(int retreatLines)
        {
            Debug.Log("GameRevive");
            _started = true;
            Controller.enabled = true;
            MonsterLegion.Retreat(retreatLines);
        }

        /// <summary>
        /// Also reached from OnLogout while a game is running. Input goes off first, then time,
        /// units, the Unity and Lua hooks, effects, and finally the outside music.
        /// </summary>
        public static void GameRelease()
        {
            _started = false;
            Controller.Disable();
            Controller.Active = false;
            TimeController.OnGameRelease();
            MonsterLegion.OnGameRelease();
            Immortal.OnGameRelease();
            if (_unityProxy.onRelease != null)
                _unityProxy.onRelease.Invoke();
            if (_luaProxy != null) 
                _luaProxy.OnGameRelease();
            Game.EffectPlayer.OnGameRelease();
            Game.AudioPlayer.PlayMusic(OutsideBattleMusic);
        }

        /// <summary>
        /// Time is paused even outside a game, but input is changed only while a game runs, so
        /// pause and resume before GameStart leave input disabled.
        /// </summary>
        public static void GamePause()
        {
            TimeController.OnGamePause();
            if (_started)
                Controller.enabled = false;
        }

        public static void GameResume()
        {
            TimeController.OnGameResume();
            if (_started)
                Controller.enabled = true;
        }

        /// <summary>
        /// Requires Initial to have run, because TimeController is assigned there.
        /// </summary>
        public static void InitTimeConfig(float delayScaleTime, float gameTimeScale)
        {
            TimeController.SetTimeConfig(delayScaleTime, gameTimeScale);
        }
    }
}
