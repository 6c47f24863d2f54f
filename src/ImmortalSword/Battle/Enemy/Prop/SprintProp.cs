/*
 * When triggered, shows a global buff icon at the unit's screen position and gives the player a
 * Sprint buff for round_time_1 rounds.
 */
using ImmortalSword.Battle.Buff;
using UnityEngine;

namespace ImmortalSword.Battle.Enemy.Prop
{
    public class SprintProp : BasicProp
    {
        protected override bool DelayRemove => false;

        protected override void OnTrigger(Player.Sword sword)
        {
            int rounds = Data.round_time_1;
            // The share key is the unit's id, and both the icon and the buff receive it.
            int share = (int)Unit.Info.id;

            // Global buff icon
            Camera cam = Camera.main;
            Vector3 pos = cam != null ? cam.WorldToScreenPoint(Unit.Position) : Unit.Position;
            BattleSystem.OnBuffEnable(share, rounds, pos);

            BattleSystem.Immortal.AddBuff(BuffType.Sprint, rounds, share: share);
        }
    }
}
