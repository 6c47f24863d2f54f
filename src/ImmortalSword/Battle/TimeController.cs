/*
 * Sets Unity's global time scale for a round. From OnEmitStart, the game runs at normal speed for
 * _delayScaleTime seconds and then at _gameTimeScale. While recalling, _recallTimeScale is
 * multiplied in. Pausing forces the scale to 0 but keeps the last requested scale for
 * OnGameResume.
 */
using UnityEngine;

namespace ImmortalSword.Battle
{
  public class TimeController : MonoBehaviour
  {
    private float _delayScaleTime = 6;
    private float _gameTimeScale = 1.5f;
    private float _recallTimeScale = 1.5f;

    private float _timeScale;
    private float _passTime;

    private bool _isPause;
    private bool _isAniming;
    private bool _isRecalling;

    public void Update()
    {
      if (_isPause) { return; }
      if (!_isAniming) { return; }

      // Unscaled time keeps the delay in real seconds while the game is sped up.
      _passTime += Time.unscaledDeltaTime;
      // With the defaults the scale is 1 (1.5 when recalling) for the first 6 seconds, then 1.5
      // (2.25 when recalling).
      if (_passTime > _delayScaleTime)
      {
        if (_isRecalling)
        {
          SetTimeScale(_gameTimeScale * _recallTimeScale);
        }
        else
        {
          SetTimeScale(_gameTimeScale);
        }
      }
      else
      {
        if (_isRecalling)
        {
          SetTimeScale(_recallTimeScale);
        }
        else
        {
          SetTimeScale(1.0f);
        }
      }
    }

    public void Initialize()
    {
      _timeScale = 1;
    }

    public void SetTimeConfig(float delayScaleTime, float gameTimeScale)
    {
      _delayScaleTime = delayScaleTime;
      _gameTimeScale = gameTimeScale;
    }

    public void SetRecallTimeConfig(float recallTimeScale)
    {
      _recallTimeScale = recallTimeScale;
    }

    public void StartImmortalRecycle()
    {
      _isRecalling = true;
    }

    public void OnRoundStart()
    {
      _isRecalling = false;
      // The speed-up stays off until the next OnEmitStart resets the timer.
      _isAniming = false;

      SetTimeScale(1);
    }

    public void OnEmitStart()
    {
      _isAniming = true;
      _passTime = 0;
    }

    public void OnGameRelease()
    {
      SetTimeScale(1);
    }

    public void OnGameResume()
    {
      _isPause = false;
      // This restores whatever scale was requested during the pause.
      UnityEngine.Time.timeScale = _timeScale;
    }

    public void OnGamePause()
    {
      _isPause = true;
      UnityEngine.Time.timeScale = 0;
    }

    public void SetTimeScale(float value)
    {
      // Skips writing an unchanged scale, since Update calls this every frame.
      if (Mathf.Approximately(_timeScale, value)) { return; }

      _timeScale = value;
      // While paused, only the requested value is stored.
      if (!_isPause)
      {
        UnityEngine.Time.timeScale = value;
      }
    }
  }
}
