/*
 * Drives an Animator with "Play" and "Stop" triggers and exposes inspector-set loop and duration
 * values, which Effect reads when the prefab has no ParticleSystem.
 */
using UnityEngine;

namespace ImmortalSword.Media
{
	public class EffectAnimator : MonoBehaviour
	{
		private static readonly int PlayId = Animator.StringToHash("Play");
		private static readonly int StopId = Animator.StringToHash("Stop");

		[SerializeField] private bool loop;
		[SerializeField] private float duration;
		
		private Animator _anim;

		public bool Loop => loop;
		public float Duration => duration;

		private void Awake()
		{
			_anim = GetComponent<Animator>();
		}

		public virtual void Play()
		{
			// Fires the trigger only if layer 0 has a state with the same hash, so prefabs with no
			// Play state are left alone.
			if (_anim != null && _anim.HasState(0, PlayId))
				_anim.SetTrigger(PlayId);
		}

		public virtual void Stop()
		{
			if (_anim != null && _anim.HasState(0, StopId))
				_anim.SetTrigger(StopId);
		}
	}
}
