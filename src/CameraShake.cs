using ImmortalSword;
using UnityEngine;

/// <summary>
/// Sits on the main camera. Setting BisOnShake starts a short shake of the camera around where it
/// stood; the flag clears itself when the shake ends. Off while the graphics switch HitShakeEnable
/// is off.
/// </summary>
public class CameraShake : MonoBehaviour
{
    public bool BisOnShake;

    [SerializeField] private float duration = 0.2f;
    [SerializeField] private float amplitude = 0.1f;

    private Vector3 _origin;
    private float _elapsed;

    private void LateUpdate()
    {
        if (!BisOnShake) return;

        if (!Game.GraphicsConfig.HitShakeEnable)
        {
            BisOnShake = false;
            return;
        }

        var trans = transform;
        if (_elapsed == 0f)
        {
            _origin = trans.localPosition;
        }

        // Real time, so the shake lasts the same while the battle runs sped up or paused.
        _elapsed += Time.unscaledDeltaTime;
        if (_elapsed >= duration)
        {
            trans.localPosition = _origin;
            _elapsed = 0f;
            BisOnShake = false;
            return;
        }

        trans.localPosition = _origin + (Vector3)(Random.insideUnitCircle * amplitude);
    }
}
