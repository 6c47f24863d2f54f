/*
 * On collision, reflects the sword in a uniformly random direction in the XY plane.
 */
using ImmortalSword.Battle.Player;
using UnityEngine;

namespace ImmortalSword.Battle.Enemy.Prop
{
    public class RandomReflectProp : BasicProp
    {
        protected override bool DelayRemove => true;

        protected override void OnTrigger(Sword sword)
        {
            var val = Random.Range(0f, 360f);
            // Rotates up about Z; e.g. 90 degrees gives (-1, 0, 0).
            var dir = Quaternion.Euler(0, 0, val) * Vector3.up;
            sword.Reflect(dir);
        }
    }
}
