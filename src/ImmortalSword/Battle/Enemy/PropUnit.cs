/*
 * Board unit that carries an optional prop behaviour, built by the prop factory from the unit
 * data's skill id and recycled on Release. Initial also scales the unit by its size and may play a
 * placing animation. A hit runs the prop. If the prop asks for delayed removal, the unit stays
 * alive, plays a hit animation and is registered once for delayed death with the monster legion;
 * otherwise the dead event fires at once. Hits always report a miss.
 */
using ImmortalSword.Battle.Enemy.Prop;
using ImmortalSword.XLua.Data;
using UnityEngine;

namespace ImmortalSword.Battle.Enemy
{
    public class PropUnit : Unit
    {
        private static readonly int HashPlace = Animator.StringToHash("Place");
        private static readonly int HashHit = Animator.StringToHash("Hit");
        
        private BasicProp _prop;
        private Collider2D _collider2d;
        private bool _alive;
        private bool _delayDeathRegistered;

        private Animator _anim;

        public override bool Alive => _alive;

        public override Collider2D Collider => _collider2d;

        protected override string Icon
        {
            get
            {
                // With a prop, a nonzero IconIndex picks the data's second icon; base.Icon reads
                // the first.
                if (_prop == null) return base.Icon;
                else return _prop.IconIndex != 0 ? Info.icon2 : Info.icon;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            _anim = GetComponent<Animator>();
            _collider2d = GetComponentInChildren<Collider2D>();
        }

        public override void Initial(UnitData info)
        {
            _alive = true;
            // Cleared on each Initial so a reused unit registers for delayed death again on its
            // first hit.
            _delayDeathRegistered = false;

            // The prop is created before base.Initial because base.Initial reads Icon, which
            // depends on _prop, to pick the head sprite.
            if (info.skill != 0)
            {
                _prop = BattleSystem.PropFactory.Create(this, info.skill);
            }

            if (info.size > 1)
            {
                Trans.localScale = Vector3.one * info.size;
            }

            if (info.buff_show > 0)
            {
                _anim.SetTrigger(HashPlace);
            }

            base.Initial(info);
        }

        public override void Release()
        {
            base.Release();
            if (_prop != null)
            {
                BattleSystem.PropFactory.Recycle(ref _prop);
            }

            // Scale is only restored when Initial changed it, that is for sizes above 1.
            if (Info.size > 1)
            {
                Trans.localScale = Vector3.one;
            }
        }

        public override HitResult BeHit(Player.Sword sword)
        {
            // Without a prop, the first hit kills the unit.
            if (_prop != null) _alive = _prop.Trigger(sword);
            else _alive = false;
            if (!_alive)
            {
                InvokeDeadEvent();
            }
            else
            {
                DelayDead();
                _anim.SetTrigger(HashHit);
            }
            return HitResult.Miss;
        }

        private void DelayDead()
        {
            // Keeps repeated hits from registering the same unit more than once per Initial.
            if (_delayDeathRegistered) return;

            // 注册点在击中时而不是初始化时，这是为了避免进场时引发log塔自爆判定
            BattleSystem.MonsterLegion.RegisterDelayDeath(this);
            _delayDeathRegistered = true;
        }
    }
}
