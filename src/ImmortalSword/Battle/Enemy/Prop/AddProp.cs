/*
 * When hit, spawns another sword at the hitting sword's local position and direction; it asks for
 * no delayed removal, so its unit dies at once.
 */
using ImmortalSword.Battle.Player;
using UnityEngine;

namespace ImmortalSword.Battle.Enemy.Prop
{
    public class AddProp : BasicProp
    {
        protected override bool DelayRemove => false;

        protected override void OnTrigger(Sword sword)
        {
            BattleSystem.Immortal.AddSword(sword.LocalPosition, sword.Direction);
        }
    }
}
