/*
 * Shows a feature icon on a unit, scaled by the unit's size, with an optional rounds counter that
 * stays hidden until SetRounds first gives it a value.
 */
using SelmeTix.Unity;
using UnityEngine;

namespace ImmortalSword.Battle.Enemy
{
    public class FeatureView : MonoBehaviour
    {
        [SerializeField] private float scaleIncr;
        [SerializeField] private SpriteRenderer sprIcon;
        [SerializeField] private GameObject roundNode;
        [SerializeField] private TextMesh txtRound;

        private Transform _trans;
        /// <summary>
        /// Tracks the counter's visible state so SetActive is called only when that state changes.
        /// </summary>
        private bool _roundsActive;

        private void Awake()
        {
            _trans = transform;
        }

        public void Initial(Sprite icon, int size)
        {
            sprIcon.sprite = icon;
            SetRoundsActive(false);
            // Scale grows by scaleIncr per size step above 1. With scaleIncr 0.2, size 1 gives 1
            // and size 3 gives 1.4.
            _trans.localScale = Vector3.one * (1 + (size - 1) * scaleIncr);
        }

        public void Release()
        {
            if (_roundsActive)
                SetRoundsActive(false);
        }

        public void SetRounds(int rounds)
        {
            if (!_roundsActive)
                SetRoundsActive(true);

            txtRound.text = rounds.ToString();
        }

        private void SetRoundsActive(bool active)
        {
            _roundsActive = active;
            roundNode.SetActive(active);
        }

    }
}
