using SelmeTix.Unity;
using UnityEngine;

namespace ImmortalSword.Battle.Enemy
{
    public class HpBarView : HpView
    {
        [SerializeField] private SpriteRenderer hpBar;

        private Vector2 _size;
        private float _maxWidth;

        private void GetSizeInfo()
        {
            _size = hpBar.size;
            _maxWidth = _size.x;
        }

        private void UpdateHpBar()
        {
            // The full width is read from the sprite the first time, so that size is taken as full
            // hp.
            if (_maxWidth <= 0)
                GetSizeInfo();

            // Width scales with hp: 100 wide at 30 of 60 hp gives 50. A zero or negative max hp
            // (the hidden view) gives no width.
            _size.x = MaxHp > 0 ? _maxWidth * Hp / MaxHp : 0;
            hpBar.size = _size;
        }

        public override void Set(int hp)
        {
            base.Set(hp);
            UpdateHpBar();
        }

        public override void Tween(int hp)
        {
            base.Tween(hp);
            UpdateHpBar();
        }
    }
}
