/*
 * Drives every TweenComponent on the same GameObject with one shared tween player, passing each
 * progress value to all of them. Awake collects the components and builds the player from the
 * serialized curve type and duration, so later changes to those fields do not take effect;
 * completion is forwarded to the onComplete event.
 */
using UnityEngine;
using UnityEngine.Events;

namespace SelmeTix.Tween.Component
{
    public class TweenPrefab : MonoBehaviour
    {
        [SerializeField] private CurveType curveType;
        [SerializeField] private float duration;
        [SerializeField] private bool loop;
        [SerializeField] private bool playOnAwake;
        [SerializeField] private UnityEvent onComplete;

        private TweenComponent[] _components;
        private ITweenPlayer _player;

        public bool Active
        {
            get { return gameObject.activeSelf; }
            set { gameObject.SetActive(value); }
        }

        private void Awake()
        {
            _components = GetComponents<TweenComponent>();
            CreatePlayer();
        }

        private void OnEnable()
        {
            // Runs on every enable, not just the first, so each reactivation starts a forward
            // play.
            if (playOnAwake)
            {
                Play(false);
            }
        }

        private void CreatePlayer()
        {
            switch (curveType)
            {
                case CurveType.EaseIn:
                    _player = SimpleTween.EaseIn(UpdateTween, duration, false);
                    break;

                case CurveType.EaseOut:
                    _player = SimpleTween.EaseOut(UpdateTween, duration, false);
                    break;

                case CurveType.EaseInOut:
                    _player = SimpleTween.EaseInOut(UpdateTween, duration, false);
                    break;

                default:
                    // Linear is also used for any value outside the listed curves.
                    _player = SimpleTween.Linear(UpdateTween, duration, false);
                    break;
            }

            _player.Then(OnComplete);
        }

        private void UpdateTween(float t)
        {
            var length = _components.Length;
            // The array is fixed in Awake; components added later are not driven.
            for (var i = 0; i < length; i++)
            {
                _components[i].UpdateTween(t);
            }
        }

        public void Play()
        {
            Play(false);
        }

        public void Play(bool inverse)
        {
            if (!Active)
            {
                // With playOnAwake, activating here runs OnEnable's forward Play before the call
                // below.
                Active = true;
            }

            _player.Play(loop, inverse);
        }

        private void OnComplete()
        {
            onComplete?.Invoke();
        }

        private enum CurveType
        {
            Linear,
            EaseIn,
            EaseOut,
            EaseInOut,
        }
    }
}
