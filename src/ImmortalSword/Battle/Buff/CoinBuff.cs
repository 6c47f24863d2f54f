/*
 * Buff that makes the fighting rule drop coins while it is active. On removal it switches coin
 * drops off and reports the id it took from arg1 to the battle system.
 */
namespace ImmortalSword.Battle.Buff
{
    /// <summary>
    /// 金币buff
    /// </summary>
    public class CoinBuff : BasicBuff
    {
        private int _buffId;
        public override BuffType Type => BuffType.Coin;

        protected override void OnInitial(int arg0, int arg1)
        {
            // arg0 is unused; only the id is needed.
            _buffId = arg1;
        }

        protected override void OnEnable(IBuffTarget target)
        {
            BattleSystem.FightingRule.SetDropCoin(true);
        }

        protected override void OnDisable(IBuffTarget target)
        {
            BattleSystem.FightingRule.SetDropCoin(false);
            BattleSystem.OnBuffDisable(_buffId);
        }
    }
}
