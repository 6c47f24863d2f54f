/*
 * Cycles the battle background through four seasons, moving on one season every _interval minutes
 * of real clock time and starting from a random season. Each switch loads the current and the
 * previous season's sprites, then may play a fade animation. Each season's particle effect is
 * shown only when quality is not QUALITY_LOW. Quality changes arrive through the "EVENT_QUALITY"
 * messenger event, which is registered in Start and removed in OnDestroy.
 */
using ImmortalSword.Asset;
using System;
using System.Collections;
using SelmeTix.Time;
using SelmeTix.Unity;
using UnityEngine;

namespace ImmortalSword.Battle
{
  public class SwitchBackGround : MonoBehaviour
  {
    public int _interval = 1;
    private Animator _BgChangeAni;
    public SpriteRenderer _LastBg;
    public SpriteRenderer _NowBg;
    public GameObject Effect_au;
    public GameObject Effect_fs;
    public GameObject Effect_winter;

    public const int QUALITY_LOW = 1;
    public const int STATE_SPRING = 0;
    public const int STATE_SUMMER = 1;
    public const int STATE_AUTUMN = 2;
    public const int STATE_WINTER = 3;

    private UnityEngine.U2D.SpriteAtlas _headAtlas;

    private DateTime _startTime;
    private int _state;
    private int _quality;

    /// <summary>
    /// The delegate is kept so that the same instance can be passed to RemoveListener.
    /// </summary>
    private System.Delegate _delegateQualityChange;

    private void Start()
    {
      _BgChangeAni = GetComponent<Animator>();

      _delegateQualityChange = new Action<int>(OnQualityChange);
      XLuaMessenger.AddListener("EVENT_QUALITY", _delegateQualityChange);
    }

    public void OnDestroy()
    {
      XLuaMessenger.RemoveListener("EVENT_QUALITY", _delegateQualityChange);
      _delegateQualityChange = null;
    }

    private void OnEnable()
    {
      // With no saved preference, quality defaults to one above QUALITY_LOW, so the season effects
      // are on.
      _quality = PlayerPrefs.GetInt("Quality", QUALITY_LOW + 1);

      _startTime = DateTime.Now;
      // The start season is random. Moving _startTime back by that many periods makes the formula
      // in Update yield the same season, so no switch fires at once.
      _state = UnityEngine.Random.Range(STATE_SPRING, STATE_WINTER + 1);
      // With _interval 1 and a start state of 2, the start time moves back 120 seconds, and 120 /
      // 60 % 4 gives 2 again.
      var sec = _state * _interval * 60;
      _startTime = _startTime.AddSeconds(-sec);

      ShowBg(_state, false);
    }

    private void OnQualityChange(int quality)
    {
      _quality = quality;
      UpdateQuality();
    }

    private void Update()
    {
      var endTime = DateTime.Now; //现在
      var sec = ExecDateDiff(_startTime, endTime); //这个得数应该是秒数
      // A zero difference is possible only in the first second after starting from spring, when
      // the start time was not shifted.
      if (sec == 0)
      {
        return;
      }

      // The elapsed whole periods wrap modulo four: with _interval 1 and 250 seconds, 250 / 60 =
      // 4, and 4 % 4 = 0, which is spring.
      var state = (sec / (_interval * 60)) % 4;
      if (_state == state)
      {
        return;
      }

      _state = state;
      ShowBg(_state, true);
    }

    private void ShowBg(int state, bool isPlayAni)
    {
      // Each branch hides the other two effects. Each sprite load pairs a season with the one
      // before it (spring with winter), so _LastBg shows the background being replaced.
      if (state == STATE_WINTER)
      {
        Effect_au.SetActive(false);
        Effect_fs.SetActive(false);
        Effect_winter.SetActive(_quality == QUALITY_LOW ? false : true);
        Timer.SetCoroutine(LoadBg("winter", "autumn", isPlayAni));
      }
      else if (state == STATE_AUTUMN)
      {
        Effect_fs.SetActive(false);
        Effect_winter.SetActive(false);
        Effect_au.SetActive(_quality == QUALITY_LOW ? false : true);
        Timer.SetCoroutine(LoadBg("autumn", "summer", isPlayAni));
      }
      else if (state == STATE_SUMMER)
      {
        Effect_fs.SetActive(false);
        Effect_winter.SetActive(false);
        Effect_au.SetActive(false);
        Timer.SetCoroutine(LoadBg("summer", "spring", isPlayAni));
      }
      else
      {
        Effect_au.SetActive(false);
        Effect_winter.SetActive(false);
        Effect_fs.SetActive(_quality == QUALITY_LOW ? false : true);
        Timer.SetCoroutine(LoadBg("spring", "winter", isPlayAni));
      }
    }

    /// <summary>
    /// Only the effects are toggled again, with no background load.
    /// </summary>
    private void UpdateQuality()
    {
      if (_state == STATE_WINTER)
      {
        Effect_au.SetActive(false);
        Effect_fs.SetActive(false);
        Effect_winter.SetActive(_quality == QUALITY_LOW ? false : true);
      }
      else if (_state == STATE_AUTUMN)
      {
        Effect_fs.SetActive(false);
        Effect_winter.SetActive(false);
        Effect_au.SetActive(_quality == QUALITY_LOW ? false : true);
      }
      else if (_state == STATE_SUMMER)
      {
        Effect_fs.SetActive(false);
        Effect_winter.SetActive(false);
        Effect_au.SetActive(false);
      }
      else
      {
        Effect_au.SetActive(false);
        Effect_winter.SetActive(false);
        Effect_fs.SetActive(_quality == QUALITY_LOW ? false : true);
      }
    }

    private IEnumerator LoadBg(string name, string lastName, bool isPlayAni)
    {
      YieldResult<Sprite> currentBgResult = Loader.LoadSceneBackGround(name);
      yield return currentBgResult;
      YieldResult<Sprite> lastBgResult = Loader.LoadSceneBackGround(lastName);
      yield return lastBgResult;
      // The sprites are assigned only after both loads finish, so both renderers change in the
      // same frame.
      _LastBg.sprite = lastBgResult.Value;
      _NowBg.sprite = currentBgResult.Value;
      if (isPlayAni)
      {
        // A normalized time of 0 restarts the fade from its beginning even if it is already
        // playing.
        _BgChangeAni.Play("ChangeAlpha", 0, 0);
      }
    }

    private int ExecDateDiff(DateTime dateBegin, DateTime dateEnd)
    {
      var tsBegin = new TimeSpan(dateBegin.Ticks);
      var tsEnd = new TimeSpan(dateEnd.Ticks);
      // Duration makes the span positive, so the order of the arguments does not matter. The int
      // cast drops fractional seconds.
      var tsInterval = tsBegin.Subtract(tsEnd).Duration();
      return (int)tsInterval.TotalSeconds; //得到“秒”数
    }
  }
}
