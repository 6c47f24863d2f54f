/*
 * Switches for battle visuals such as hits, sword light, blood, hit color, shake, death effects,
 * bloom and alpha; each defaults to on.
 */
using UnityEngine;

namespace ImmortalSword.Battle.Config
{
    public class GraphicsConfig
    {
        public bool HitEnable = true;
        public bool SwordLightEnable = true;
        public bool BloodEnable = true;
        public bool HitColorEnable = true;
        public bool HitShakeEnable = true;
        public bool DeadEffectEnable = true;
        public bool BloomEffect = true;
        public bool AlphaEffect = true;
    }
}
