/*
 * On collision, adds value_1 to the immortal's extra mirror HP.
 */
using ImmortalSword.Battle.Player;

namespace ImmortalSword.Battle.Enemy.Prop
{
    public class MirrorProp : BasicProp
    {
        protected override bool DelayRemove => false;

        protected override void OnTrigger(Sword sword)
        {
            BattleSystem.Immortal.AddExtraMirrorHp(Data.value_1);
        }
    }
}
