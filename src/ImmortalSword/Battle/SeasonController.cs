/*
 * Drives the battle background. On enable it shows spring, and a Timer interval then steps through
 * spring, summer, autumn and winter in a loop, cross-fading through an Animator state with the old
 * sprite on a back renderer. Sprites load by coroutine on first use and are cached per season
 * index. A season effect plays only while effects are enabled and quality is not low, and is
 * re-checked when a quality event arrives through XLuaMessenger. Static setters toggle switching
 * and effects whether or not an instance exists, and boss fights force the night background, which
 * halts the stepping.
 */
using ImmortalSword.Asset;
using SelmeTix.Time;
using UnityEngine;

namespace ImmortalSword.Battle
{
    /// <summary>
    /// 只处理动态四季的显示逻辑
    /// </summary>
    public class SeasonController : MonoBehaviour
    {
        public SpriteRenderer backSeasonRenderer;
        public SpriteRenderer foreSeasonRenderer;
        /// <summary>
        /// Interval passed to Timer.SetInterval between automatic season steps.
        /// </summary>
        public int switchInterval = 60;

        /// <summary>
        /// 低画质
        /// </summary>
        private const int QualityLow = 1;
        /// <summary>
        /// 春季 背景
        /// </summary>
        private const int SeasonSpring = 0;
        /// <summary>
        /// 夏季 背景
        /// </summary>
        private const int SeasonSummer = 1;
        /// <summary>
        /// 秋季 背景
        /// </summary>
        private const int SeasonAutumn = 2;
        /// <summary>
        /// 冬季 背景
        /// </summary>
        private const int SeasonWinter = 3;
        /// <summary>
        /// 魔域 背景
        /// </summary>
        private const int SeasonNight = 4;
        
        /// <summary>
        /// 春季 特效
        /// </summary>
        private const uint SpringEffect = 101;
        /// <summary>
        /// 秋季 特效
        /// </summary>
        private const uint AutumnEffect = 102;
        /// <summary>
        /// 冬季 特效
        /// </summary>
        private const uint WinterEffect = 103;
     
        /// <summary>
        /// Indexed by the season constants; each name is both the sprite resource name and the key
        /// for its _spriteCaches slot.
        /// </summary>
        private readonly string[] _seasonNames =
                {"spring"/*春*/, "summer"/*夏*/, "autumn"/*秋*/, "winter"/*冬*/, "night"/*魔域*/};

        private Animator _switchAnim;
        private UnityEngine.U2D.SpriteAtlas _headAtlas;
        private static readonly int ID_ChangeAlpha = Animator.StringToHash("ChangeAlpha");
        /// <summary>
        /// Interval handle; 0 means no timer, which StartSwitch checks before creating one.
        /// </summary>
        private uint _switchTimer;
        /// <summary>
        /// Set in Awake; the static setters test it with Unity's bool check, so a destroyed
        /// instance counts as absent.
        /// </summary>
        private static SeasonController _instance;
        private int _season;
        private uint _effect;
        private int _quality;
        private System.Action _switchSeasonAction;
        /// <summary>
        /// Static, so values set while no instance exists are still in force when the next one is
        /// enabled.
        /// </summary>
        private static bool _seasonEffectEnable = true;
        private static bool _seasonSwitchEnable = true;

        /// <summary>
        /// Stored so the same delegate is passed to AddListener and RemoveListener.
        /// </summary>
        private System.Delegate _delegateQualityChange;
        private Sprite[] _spriteCaches;

        /// <summary>
        /// 魔域
        /// </summary>
        public bool IsNight => _season == SeasonNight;

        #region Unity function
        private void Awake()
        {
            _instance = this;
            _spriteCaches = new Sprite[_seasonNames.Length];
            _switchAnim = GetComponent<Animator>();
            // One cached delegate reused by every StartSwitch call.
            _switchSeasonAction = SwitchSeason;
            _delegateQualityChange = new System.Action<int>(OnQualityChange);
        }

        private void Start()
        {
            XLuaMessenger.AddListener("EVENT_QUALITY", _delegateQualityChange);
        }

        public void OnDestroy()
        {
            XLuaMessenger.RemoveListener("EVENT_QUALITY", _delegateQualityChange);
            _delegateQualityChange = null;
        }

        private void OnEnable()
        {
            // Quality comes from PlayerPrefs, with 2 when nothing is stored; only the value 1
            // counts as low.
            _quality = PlayerPrefs.GetInt("Quality", 2);
            // Every enable restarts at spring with no cross-fade.
            _season = SeasonSpring;
            DisplaySeason(false);

            if(_seasonSwitchEnable)
                StartSwitch();
        }

        /// <summary>
        /// 随机切换到一个季节
        /// </summary>
        private void RandomSeason(bool crossFade)
        {
            // 必须是季节, 不能直接是魔域
            _season = Random.Range(SeasonSpring, SeasonNight);
            DisplaySeason(crossFade);
        }

        private void OnDisable()
        {
            StopSwitch();
            // Ends the effect along with the timer so nothing keeps playing while the controller
            // is disabled.
            if(IsEffectPlaying)
                StopSeasonEffect();
        }

        // 游戏直接退出, 立刻释放所有特效资源
        private void OnApplicationQuit()
        {
            StopSwitch();
            if(IsEffectPlaying)
                StopSeasonEffect();
        }
        #endregion Unity function

        #region Season Switch
        private void StartSwitch()
        {
            // 启动计时器, 60s季节切换一次
            if(_switchTimer == 0)
                _switchTimer = Timer.SetInterval(switchInterval, _switchSeasonAction);            
        }

        private void StopSwitch()
        {
            // 取消计时器
            if(_switchTimer > 0)
                Timer.CancelInterval(ref _switchTimer);            
        }

        private void SwitchSeason()
        {
            // The timer keeps firing during night but changes nothing until ExitBossNight picks a
            // season.
            if(_season == SeasonNight)
                return;

            // Wraps within the four seasons, e.g. winter (3) becomes (3 + 1) % 4 = 0, spring.
            _season = (_season+1)%SeasonNight;
            DisplaySeason(true);
        }
        #endregion Season

        #region Quality

        private void OnQualityChange(int quality)
        {
            _quality = quality;
            UpdateQuality();
        }

        /// <summary>
        /// 获取当前季节的特效ID
        /// </summary>
        private uint GetEffectId()
        {
            // Summer and night have no effect and return 0.
            switch(_season)
            {
                case SeasonWinter:
                    return WinterEffect;
                case SeasonSpring:
                    return SpringEffect;
                case SeasonAutumn:
                    return AutumnEffect;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// 当前是否正播放季节特效
        /// </summary>
        private bool IsEffectPlaying => _effect != 0;

        private void PlaySeasonEffect()
        {
            // Stopping first keeps only one effect handle alive at a time.
            if(IsEffectPlaying)
                StopSeasonEffect();

            var effectId = GetEffectId();
            // With 0 nothing plays, and _effect stays 0 from the stop above, so night or summer
            // ends any earlier effect.
            if(effectId == 0)
                return;
            
            _effect = Media.EffectUtils.PlayOnEffectLayer(effectId, Vector3.zero);
        }

        private void StopSeasonEffect()
        {
            Media.Effect.StopEmit(_effect);
            _effect = 0;
        }
        #endregion Quality

        private void DisplaySeason(bool crossFade)
        {
            // If the sprite is not cached, the coroutine loads it and displays it once loading
            // finishes.
            var seasonSprite = _spriteCaches[_season];
            // 未加载过资源
            if(seasonSprite == null)
            {
                var resName = _seasonNames[_season];
                StartCoroutine(LoadAndShow(resName, crossFade));
                return;
            }

            DisplaySeason(seasonSprite, crossFade);
        }

        private void DisplaySeason(Sprite sprSeason, bool crossFade)
        {
            if(crossFade)
            {
                // The old sprite moves to the back renderer before the fore one takes the new
                // sprite.
                var sprOldSeason = foreSeasonRenderer.sprite;
                CrossFadeSeason(sprOldSeason, sprSeason);
            }
            else
                foreSeasonRenderer.sprite = sprSeason;

            // Runs on every display, so each season change replaces the effect when effects are
            // allowed.
            if(_seasonEffectEnable && _quality != QualityLow)
                PlaySeasonEffect();
        }

        /// <summary>
        /// 季节控制器是隔60s切换一次季节, 完全独立的模块, 静态表示这个控制器的开关，用于boss战
        /// </summary>
        /// <param name="enable"></param>
        public static void SetSeasonSwitchEnable(bool enable)
        {
            // With a live instance the change applies at once; otherwise only the flag is stored
            // for the next OnEnable.
            if(_instance)
                _instance.SetSeasonSwitchEnableInternal(enable);
            else
                _seasonSwitchEnable = enable;
        }

        private void SetSeasonSwitchEnableInternal(bool enable)
        {
            // Skips an unchanged value so the timer is neither started twice nor stopped twice.
            if(_seasonSwitchEnable == enable)
                return;

            // Branches on the old value: enabled before means it is being turned off, so the timer
            // stops.
            if(_seasonSwitchEnable) 
                StopSwitch();
            else
                StartSwitch();

            _seasonSwitchEnable = enable;
        }

        /// <summary>
        /// 设置季节特效开关
        /// </summary>
        public static void SetSeasonEffectEnable(bool enable)
        {
            if(_instance)
                _instance.SetSeasonEffectEnableInternal(enable);
            else
                _seasonEffectEnable = enable;
        }

        private void SetSeasonEffectEnableInternal(bool enable)
        {
            if(_seasonEffectEnable == enable)
                return;

            // Effects never play at low quality, so only the stop or start is skipped there; the
            // flag still updates.
            bool hasEffect = (_quality != QualityLow);

            if(_seasonEffectEnable) 
            {
                // 不可视时必须停止特效
                if(hasEffect && IsEffectPlaying)
                    StopSeasonEffect();
            }
            else
            {
                // 可视时必须启动特效
                if(hasEffect && !IsEffectPlaying)
                    PlaySeasonEffect();
            }

            _seasonEffectEnable = enable;
        }

        /// <summary>
        /// 关闭季节特效
        /// </summary>
        public void DisableSeasonEffect()
        {
            if(IsEffectPlaying)
                StopSeasonEffect();
            // The flag is static, so effects stay off for later instances until
            // SetSeasonEffectEnable(true).
            _seasonEffectEnable = false;
        }

        public void EnterBossNight()
        {
            // Night also ends the season effect, because GetEffectId returns 0 for it.
            _season = SeasonNight;
            DisplaySeason(true);
        }

        public void ExitBossNight()
        {
            // Picks one of the four seasons at random and cross-fades to it.
            RandomSeason(true);
        }

        #region Quality
        /// <summary>
        /// Starts the effect when effects are enabled, quality allows it and none is playing; stops
        /// it when quality drops to low.
        /// </summary>
        private void UpdateQuality()
        {
            bool hasEffect = (_quality != QualityLow);

            // 两者都可视时, 播放特效
            if(_seasonEffectEnable && hasEffect && !IsEffectPlaying)
            {
                PlaySeasonEffect();
                return;
            }
            
            // 两者不可视时, 停止特效
            if(!hasEffect && IsEffectPlaying)
                StopSeasonEffect();
        }
        #endregion Quality

        private System.Collections.IEnumerator LoadAndShow(string seasonName, bool crossFade)
        {
            var result = Loader.LoadSeasonSprite(seasonName);
            yield return result;
            // The slot is found from the requested name rather than _season, so the sprite is
            // cached under the season it belongs to.
            var index = System.Array.IndexOf(_seasonNames, seasonName);
            if(index >= 0)
                _spriteCaches[index] = result.Value;
            DisplaySeason(result.Value, crossFade);
        }

        private void CrossFadeSeason(Sprite oldSeason, Sprite newSeason)
        {
            backSeasonRenderer.sprite = oldSeason;
            foreSeasonRenderer.sprite = newSeason;
            // Plays on layer 0 from normalized time 0, so the fade restarts on every change.
            _switchAnim.Play(ID_ChangeAlpha, 0, 0f);
        }
    }
}
