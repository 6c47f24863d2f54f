/*
 * Looks up the project's layer indices by name once, when the class is first used, and builds
 * physics query masks from them: walls only, walls and monsters, and that pair plus the recycle
 * and prop layers.
 */
using UnityEngine;

namespace ImmortalSword
{
    public static class CustomLayer
    {
        public static readonly int Wall = LayerMask.NameToLayer("Wall");
        public static readonly int Sword = LayerMask.NameToLayer("Sword");
        public static readonly int Monster = LayerMask.NameToLayer("Monster");
        public static readonly int Prop = LayerMask.NameToLayer("Prop");
        public static readonly int Hero = LayerMask.NameToLayer("Hero");
        public static readonly int Recycle = LayerMask.NameToLayer("Recycle");

        public static readonly int TouchMask = 1 << Wall;
        public static readonly int ReflectMask = (1 << Wall) | (1 << Monster);
        public static readonly int HitMask = ReflectMask | (1 << Recycle) | (1 << Prop);
    }
}
