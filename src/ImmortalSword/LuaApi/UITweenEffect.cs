/*
 * Lua-constructible tween effect for the UI layer. It parents itself under the UIEffectLayer
 * transform and picks an easing curve from an integer. Emit takes screen coordinates, converts
 * both endpoints to world points through the stage camera, and passes them to the base emitter.
 */
using UnityEngine;
using SelmeTix.Tween;

namespace ImmortalSword.LuaApi
{
    [global::XLua.LuaCallCSharp]
    public class UITweenEffect : TweenEffect
    {
        public UITweenEffect(int curve) 
            : base(null, null)
        {
            // UIEffectLayer must have run Awake first, because the parent comes from its
            // transform.
            SetParent(UIEffectLayer.Transform);
            SetCurve((TweenCurve)curve);
        }

        private void SetCurve(TweenCurve curve)
        {
            // Values outside the three easing cases fall back to a linear curve.
            switch (curve)
            {
                case TweenCurve.EaseIn:
                    SetCurve(Curve.EaseIn);
                    break;
                case TweenCurve.EaseOut:
                    SetCurve(Curve.EaseOut);
                    break;
                case TweenCurve.EaseInOut:
                    SetCurve(Curve.EaseInOut);
                    break;
                default:
                    SetCurve(Curve.Linear);
                    break;
            }
        }
        
        public void SetCurve(int curve)
        {
            SetCurve((TweenCurve)curve);
        }

        public void Emit(GameObject prefab, float fx, float fy, float tx, float ty, float duration)
        {
            Camera camera = UIEffectLayer.Camera;
            Vector2 ssPos = new Vector2(fx, fy);
            // The screen point has a depth of zero, and the returned z is dropped when the result
            // is assigned back to a Vector2.
            ssPos = camera.ScreenToWorldPoint(ssPos);
            Vector2 esPos = new Vector2(tx, ty);
            esPos = camera.ScreenToWorldPoint(esPos);
            Emit(prefab, ssPos, esPos, duration);
        }

        public void Clear()
        {
            base.Clear();
        }
    }
}
