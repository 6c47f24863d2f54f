/*
 * Three props that differ only in the buff type they give the player: ReinforceAll,
 * ReinforceNormal or ReinforceExtra. Each shows a global buff icon at the unit's screen position,
 * or at its world position when there is no main camera. Each then adds its buff for round_time_1
 * rounds, with value_1 as the buff argument and the unit's id as the share key that links the icon
 * and the buff.
 */
using ImmortalSword.Battle.Buff;
using UnityEngine;

namespace ImmortalSword.Battle.Enemy.Prop
{
    public class ReinforceAllProp : BasicProp
    {
        protected override bool DelayRemove => false;

        protected override void OnTrigger(Player.Sword sword)
        {
            int rounds = Data.round_time_1;
            int arg = Data.value_1;
            int share = (int)Unit.Info.id;

            // Global buff icon
            Camera cam = Camera.main;
            Vector3 pos = cam != null ? cam.WorldToScreenPoint(Unit.Position) : Unit.Position;
            BattleSystem.OnBuffEnable(share, rounds, pos);

            // The icon and the buff get the same share value, so both refer to this unit's id.
            BattleSystem.Immortal.AddBuff(BuffType.ReinforceAll, rounds, arg, share);
        }
    }

    public class ReinforceNormalProp : BasicProp
    {
        protected override bool DelayRemove => false;

        protected override void OnTrigger(Player.Sword sword)
        {
            int rounds = Data.round_time_1;
            int arg = Data.value_1;
            int share = (int)Unit.Info.id;

            // Global buff icon
            Camera cam = Camera.main;
            Vector3 pos = cam != null ? cam.WorldToScreenPoint(Unit.Position) : Unit.Position;
            BattleSystem.OnBuffEnable(share, rounds, pos);

            // Same steps as ReinforceAllProp; only the buff type differs.
            BattleSystem.Immortal.AddBuff(BuffType.ReinforceNormal, rounds, arg, share);
        }
    }

    public class ReinforceExtraProp : BasicProp
    {
        protected override bool DelayRemove => false;

        protected override void OnTrigger(Player.Sword sword)
        {
            int rounds = Data.round_time_1;
            int arg = Data.value_1;
            int share = (int)Unit.Info.id;
            
            // Global buff icon
            Camera cam = Camera.main;
            Vector3 pos = cam != null ? cam.WorldToScreenPoint(Unit.Position) : Unit.Position;
            BattleSystem.OnBuffEnable(share, rounds, pos);

            // Same steps as ReinforceAllProp; only the buff type differs.
            BattleSystem.Immortal.AddBuff(BuffType.ReinforceExtra, rounds, arg, share);
        }
    }
}
