/*
 * Shows an integer on a TextMesh and animates changes toward a target. TweenTo records the current
 * and target values and plays a linear tween whose callback writes each intermediate value;
 * SetValue jumps straight to a value. Awake must run before either, because it caches the TextMesh
 * and creates the tween.
 */
using System;
using SelmeTix.Tween;
using UnityEngine;

namespace ImmortalSword.Common
{
	[RequireComponent(typeof(TextMesh))]
	public class ScrollNumber : MonoBehaviour
	{
		private int curValue;
		private int startValue;
		private int targetValue;

		private TextMesh textMesh;
		private float initCharacterSize;

        private ITweenPlayer tweenPlayer;
        private const float MaxDuration = 0.5f;
        private const float TweenSpeed = 0.1f;

        public bool Active { get { return gameObject.activeSelf; } set { gameObject.SetActive(value); } }

        private void SetText(int val)
        {
            string text = LargeNumber.Format(val);
            // Text of five or more characters shrinks to 85% of the character size captured in
            // Awake.
            if (text.Length >= 5)
                textMesh.characterSize = initCharacterSize * 0.85f;
            else
                textMesh.characterSize = initCharacterSize;
            textMesh.text = text;
        }

        private void UpdateTween(float x)
        {
            // The cast truncates toward zero, so the displayed value moves in whole steps.
            curValue = (int)Mathf.LerpUnclamped(startValue, targetValue, x);
            SetText(curValue);
		}

		private void Awake()
		{
            textMesh = GetComponent<TextMesh>();
            tweenPlayer = SimpleTween.Linear(UpdateTween, MaxDuration);
            initCharacterSize = textMesh.characterSize;
        }

        public void TweenTo(int value)
        {
            startValue = curValue;
            targetValue = value;
            // Duration is 0.1 s per unit of change, capped at 0.5 s: a change of 3 takes 0.3 s,
            // and a change of 20 takes 0.5 s.
            float duration = Mathf.Min(Math.Abs(targetValue - startValue) * TweenSpeed, MaxDuration);
            tweenPlayer.Play(30 ,false, duration);
        }

        public void SetValue(int value)
        {
            curValue = value;
            SetText(curValue);
        }
    }
}
