/*
 * Plain data holder with three points, a direction and a damage ratio; it has no logic of its own.
 */
using UnityEngine;

namespace ImmortalSword.Battle.Player
{
    /// <summary>
    /// 反射剑模型需要的参数
    /// </summary>
    public class MirrorEmitData
    {
        public Vector3 EmitPoint;
        public Vector3 ModelPoint;
        public Vector3 Direction;
        public Vector3 Dest;
        public float DamageRatio;
    }
}
