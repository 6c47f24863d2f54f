/*
 * On collision, plays a devour effect on the prop and recycles the sword. Every effect id is kept
 * until release, when all of them are stopped.
 */
using System.Collections.Generic;
using ImmortalSword.Battle.Player;
using SelmeTix.Media;

namespace ImmortalSword.Battle.Enemy.Prop
{
    /// <summary>
    /// 吞噬道具（如[饕餮肚腹]）：碰撞后回收剑
    /// </summary>
    public class DevourProp : BasicProp
    {
        private List<uint> _effectList;

        protected override bool DelayRemove => true;

        protected override void OnTrigger(Sword sword)
        {
            var id = Game.EffectPlayer.PlayBuffDevour(Unit.transform);
            _effectList.Add(id);
            BattleSystem.Immortal.RecycleSword(sword, true);
        }

        protected override void OnInitial()
        {
            // Created on first use and kept across pooled reuse.
            _effectList ??= new List<uint>();
        }

        protected override void OnRelease()
        {
            if (_effectList != null && _effectList.Count > 0)
            {
                // Stops each recorded effect before the list is cleared.
                _effectList.ForEach(Effect.Stop);
            }

            _effectList?.Clear();
        }
    }
}
