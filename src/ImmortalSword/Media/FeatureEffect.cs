/*
 * Serializable pair that links an enemy FeatureType to the GameObject used as its effect.
 */
using System;
using UnityEngine;
using ImmortalSword.Battle.Enemy.Feature;
using ImmortalSword.Battle.Enemy.Prop;

namespace ImmortalSword.Media {
    [Serializable]
    public struct FeatureEffect {
        public FeatureType type;
        public GameObject effect;
    }
}
