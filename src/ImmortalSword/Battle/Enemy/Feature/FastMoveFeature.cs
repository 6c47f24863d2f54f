/*
 * On every legion advance after the first since OnInitial, moves the monster forward one more line
 * and plays a sound.
 */
namespace ImmortalSword.Battle.Enemy.Feature
{
    /// <summary>
    /// 疾步
    /// 1：前进时额外向前移动一行
    /// </summary>
    public class FastMoveFeature : MonsterFeature
    {
        private bool _disable;

        protected override ITriggerRule TriggerRule => PresetTrigger.AdvanceTrigger;

        protected override void OnInitial()
        {
            // Set only here, so the first advance after initialisation is skipped and later ones
            // move the monster.
            _disable = true;
        }

        protected override void OnTrigger()
        {
            if (_disable)
            {
                _disable = false;
                return;
            }

            BattleSystem.MonsterLegion.MonsterForwardOneLine(MonsterUnit);
            Game.AudioPlayer.PlaySound(79);
        }
    }
}
