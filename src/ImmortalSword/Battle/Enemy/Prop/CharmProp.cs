/*
 * When triggered, shows a global buff icon at the unit's screen position and gives the player a
 * Charm buff for round_time_1 rounds.
 */
using ImmortalSword.Battle.Buff;
using UnityEngine;

namespace ImmortalSword.Battle.Enemy.Prop
{
    public class CharmProp : BasicProp
    {
        protected override bool DelayRemove => false;

        protected override void OnTrigger(Player.Sword sword)
        {
            int rounds = Data.round_time_1;
            // The unit's id is cast and passed both to the icon and to the buff as the share key,
            // which ties the two together.
            int share = (int)Unit.Info.id;

            // Global buff icon
            Camera cam = Camera.main;
            // With no main camera, the world position is used as it is.
            Vector3 pos = cam != null ? cam.WorldToScreenPoint(Unit.Position) : Unit.Position;
            BattleSystem.OnBuffEnable(share, rounds, pos);

            BattleSystem.Immortal.AddBuff(BuffType.Charm, rounds, share: share);
        }
    }
}
