/*
 * Shows a unit's hit points through a ScrollNumber and keeps the current and maximum values for
 * subclasses. Set jumps straight to a value and Tween animates to it.
 */
using ImmortalSword.Common;
using SelmeTix.Unity;
using UnityEngine;

namespace ImmortalSword.Battle.Enemy
{
    public class HpView : MonoBehaviour
    {
        [SerializeField] private ScrollNumber hpNumber;

        protected int Hp;
        protected int MaxHp;

        public void Initial(int maxHp)
        {
            MaxHp = maxHp;
            Set(maxHp);
            // A max hp of zero or less hides the whole view.
            gameObject.SetActive(maxHp > 0);
        }

        public virtual void Set(int hp)
        {
            Hp = hp;
            hpNumber.SetValue(hp);
        }

        public virtual void Tween(int hp)
        {
            Hp = hp;
            hpNumber.TweenTo(hp);
        }
    }
}
