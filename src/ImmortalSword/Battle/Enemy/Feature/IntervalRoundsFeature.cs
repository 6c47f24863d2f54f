/*
 * Base for monster features that fire every few rounds. Each round trigger advances a counter, and
 * when the counter reaches the interval set in round_time_1 it resets to zero and calls
 * OnTriggerRound. The view is updated on each change with the number of rounds left.
 */
namespace ImmortalSword.Battle.Enemy.Feature
{
    public abstract class IntervalRoundsFeature : MonsterFeature
    {
        private int _roundCounter;

        protected abstract void OnTriggerRound();
        protected override ITriggerRule TriggerRule => PresetTrigger.RoundTrigger;
        private int IntervalRounds => Data.round_time_1;

        #region GameFeature

        private void SetRoundCounter(int value)
        {
            _roundCounter = value;
            View.SetRounds(IntervalRounds - _roundCounter);
        }

        protected override void OnInitial()
        {
            SetRoundCounter(0);
        }

        protected override void OnTrigger()
        {
            // With an interval of 3, the counter goes 0 to 1, then 1 to 2, then resets from 2 and
            // fires, so the action runs every third round. An interval of 1 or less fires on every
            // trigger.
            if (_roundCounter < IntervalRounds - 1)
            {
                SetRoundCounter(_roundCounter + 1);
            }
            else
            {
                SetRoundCounter(0);
                OnTriggerRound();
            }
        }

        #endregion
    }
}
