/*
 * When its monster is dying, spawns a revive egg of type target_1 with trigger_time_1 as its HP.
 * It then sets the egg's parent HP to the dying monster's max HP.
 */
namespace ImmortalSword.Battle.Enemy.Feature
{
    public class ReviveFeature : MonsterFeature
    {
        private uint EggId => (uint) Data.target_1;
        private int EggHp => Data.trigger_time_1;

        protected override ITriggerRule TriggerRule => PresetTrigger.DyingTrigger;

        #region GameFeature

        protected override void OnTrigger()
        {
            MonsterUnit egg = BattleSystem.MonsterLegion.CreateReviveEgg(MonsterUnit, EggId, EggHp);
            egg.SetParentHp(MonsterUnit.MaxHp);
        }

        #endregion
    }
}
