/*
 * Buff that turns on automatic aiming in the battle controller while it is active. On removal it
 * reports its stored id to the battle system and turns automatic aiming off.
 */
namespace ImmortalSword.Battle.Buff
{
    public class CharmBuff : BasicBuff
    {
        private int _buffId;

        public override BuffType Type => BuffType.Charm;

        protected override void OnInitial(int arg0, int arg1)
        {
            // Only arg1 is kept, as the id for BattleSystem.OnBuffDisable; arg0 is ignored.
            _buffId = arg1;
        }

        protected override void OnEnable(IBuffTarget target)
        {
            BattleSystem.Controller.SetAutoAiming(true);
        }

        protected override void OnDisable(IBuffTarget target)
        {
            BattleSystem.OnBuffDisable(_buffId);
            BattleSystem.Controller.SetAutoAiming(false);
        }
    }
}
