using ImmortalSword.Battle.Buff;
using UnityEngine;

namespace ImmortalSword.Battle.Enemy.Feature
{
    /// <summary>
    /// 铁壁
    /// 1：虚弱时不受伤害和位移
    /// </summary>
    public class DefenseFeature : MonsterFeature
    {
        protected override void OnEnable()
        {
            // The Iron buff lasts exactly as long as the feature is enabled.
            MonsterUnit.AddBuff(BuffType.Iron);
        }

        protected override void OnDisable()
        {
            MonsterUnit.RemoveBuff(BuffType.Iron);
        }
    }
}
