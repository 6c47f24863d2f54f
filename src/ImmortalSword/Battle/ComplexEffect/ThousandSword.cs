/*
 * Each time its object is enabled, plays the serialized tween prefabs in array order with
 * playInterval seconds between them. Disabling the object deactivates every child of its
 * transform.
 */
using System.Collections;
using SelmeTix.Media;
using SelmeTix.Tween.Component;
using UnityEngine;

namespace ImmortalSword.Battle.ComplexEffect
{
    public class ThousandSword : EffectAnimator
    {
        [SerializeField] private TweenPrefab[] prefabs;
        [SerializeField] private float playInterval;

        private WaitForSeconds _wait;

        private void Awake()
        {
            // The wait is built once and reused for every yield, so changing playInterval after
            // Awake has no effect.
            _wait = new WaitForSeconds(playInterval);
        }

        private void OnEnable()
        {
            StartCoroutine(Play());
        }
        /// <summary>
        /// Every direct child is deactivated, whether or not a prefab played it.
        /// </summary>
        private void OnDisable()
        {
            var trans = transform;
            int count = trans.childCount;
            for (int i = 0; i < count; i++)
            {
                trans.GetChild(i).gameObject.SetActive(false);
            }
        }
        
        private IEnumerator Play()
        {
            int length = prefabs.Length;
            for (int i = 0; i < length; i++)
            {
                prefabs[i].Play();
                yield return _wait;
            }
        }
    }
}
