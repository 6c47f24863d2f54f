/*
 * Keeps one persistent game object that owns the audio player, effect player and graphics config,
 * and exposes them through static properties. Initial keeps the object across scene loads. Awake
 * builds the three subsystems and subscribes to scene loads, so each new scene empties the audio
 * and effect caches. Pausing and resuming run Lua chunks that record or reset game time.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using ImmortalSword.Battle.Config;
using ImmortalSword.Media;
using SelmeTix.Unity;
using System;

namespace ImmortalSword
{
    /// <summary>
    /// 具有通用功能的单例，总管所有子系统
    /// </summary>
    public class Game : StaticBehaviour<Game>
    {
        private AudioPlayer _audio;
        private EffectPlayer _effect;
        private GraphicsConfig _graphics;
        public static AudioPlayer AudioPlayer { get { return Inst._audio; } }
        public static EffectPlayer EffectPlayer { get { return Inst._effect; } }
        public static GraphicsConfig GraphicsConfig { get { return Inst._graphics; } }

        /// <summary>
        /// Both version strings are read from client settings on every access and are not cached.
        /// </summary>
        public static string AppVersion { get { return ClientSetting.Instance.GetStringValue("APP_VERSION"); } }
        public static string ResVersion { get { return ClientSetting.Instance.GetStringValue("RES_VERSION"); } }

        /// <summary>
        /// Brings the singleton up (its Awake builds the players) and keeps it across scene loads.
        /// </summary>
        public static void Initial()
        {
            DontDestroyOnLoad(Inst.gameObject);
        }

        private void Awake()
        {
            _audio = new AudioPlayer();
            _effect = new EffectPlayer();
            _graphics = new GraphicsConfig();

            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            _audio.ClearCache();
            _effect.ClearCache();
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            // The Lua environment can be absent, so each chunk is run through a null check.
            var lua = MonoSingleton<XLuaManager>.Instance.GetLuaEnv();
            if (pauseStatus)
            {
               lua?.DoString("ClientData:GetInstance():RecordGameLength()");
            }
            else
            {
                    lua?.DoString("WindEvent:Broadcast(Enum.WindEvent.UpdateLlandudnoCircle)");
                    lua?.DoString("ClientData:GetInstance():SetGameTime()");
            }
        }
    }
}
