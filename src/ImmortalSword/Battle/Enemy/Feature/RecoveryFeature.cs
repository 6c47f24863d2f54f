/*
 * Each round, heals the monster by value_1 percent of MaxHp rounded up, shows the amount AddHp
 * returns as a heal number, and plays an effect and sound.
 */
using UnityEngine;

namespace ImmortalSword.Battle.Enemy.Feature
{
    /// <summary>
    /// 再生
    /// 1：每轮进入时该单位会回复自身一定比例的生命值
    /// </summary>
    public class RecoveryFeature : MonsterFeature
    {
        protected override ITriggerRule TriggerRule => PresetTrigger.RoundTrigger;

        protected override void OnTrigger()
        {
            // e.g. MaxHp 95 and value_1 10 give 9.5, rounded up to 10.
            var val = Mathf.CeilToInt(MonsterUnit.MaxHp * Data.value_1 / 100f);
            // The displayed number is what AddHp returns, not the requested amount.
            val = MonsterUnit.AddHp(val);
            BattleSystem.DamageFactory.Display(Damage.NumberType.Treat, val, MonsterUnit.Position);
            Game.EffectPlayer.PlayFeatureTrigger(
                Type,
                MonsterUnit.transform,
                Vector3.zero,
                Quaternion.LookRotation(MonsterUnit.transform.InverseTransformDirection(Vector3.forward))
            );
            Game.AudioPlayer.PlaySound(80);
        }
    }
}
