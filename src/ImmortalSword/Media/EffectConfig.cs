/*
 * Editor-created asset that lists the prefabs the effect player loads under the name "effect" and
 * plays: hit, kill, smoke, feature, treatment, devour and rune effects.
 */
using UnityEngine;

namespace ImmortalSword.Media
{
    [CreateAssetMenu(fileName = "EffectConfig", menuName = "Config/Effect")]
    public class EffectConfig : ScriptableObject
    {
        public GameObject[] pointHits;
        public GameObject lineHit;
        public GameObject columnHit;
        public GameObject chainHit;
        public GameObject kill;
        public GameObject smoke;
        public FeatureEffect[] features;
        public GameObject treatLine;
        public GameObject devourBuff;
        public GameObject[] runes;
    }
}
