/*
 * Buff that calls BattleSystem.LegionSprint each time it triggers. Enabling does nothing, and
 * disabling reports the id taken from arg1.
 */
namespace ImmortalSword.Battle.Buff
{
    /// <summary>
    /// 加速buff
    /// </summary>
    public class SprintBuff : BasicBuff
    {
        private int _buffId;
        public override BuffType Type => BuffType.Sprint;
        protected override void OnInitial(int arg0, int arg1)
        {
            _buffId = arg1;
        }

        protected override void OnEnable(IBuffTarget target)
        {

        }

        protected override void OnDisable(IBuffTarget target)
        {
            BattleSystem.OnBuffDisable(_buffId);
        }
        /// <summary>
        /// Runs on every trigger, not once, so the sprint repeats for as long as the buff keeps
        /// triggering.
        /// </summary>
        protected override void OnTrigger(IBuffTarget target)
        {
            BattleSystem.LegionSprint();
        }
    }
}
