/*
 * Plain data holder that groups an Animator with emit and model positions, model scale, flight
 * direction, destination and a damage ratio.
 */
using UnityEngine;

namespace ImmortalSword.Battle.Player
{
    /// <summary>
    /// 元婴关联的信息
    /// </summary>
    public class ImmortalSeparation
    {
        public Animator Anim;
        public Vector3 EmitPoint;
        public Vector3 ModelPoint;
        public Vector3 ModelScale;
        public Vector3 Direction;
        public Vector3 Dest;
        public float DamageRatio;
    }
}
