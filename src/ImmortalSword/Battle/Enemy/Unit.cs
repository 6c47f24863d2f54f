/*
 * Base MonoBehaviour for anything placed on the enemy board. Awake caches the transform, monster
 * config and head-icon factory, and builds two reusable tweens: one lerps local position between
 * stored start and end points over the configured move duration, the other drives uniform scale
 * for the show animation. Initial stores the unit data and sets the head sprite from the
 * overridable Icon, while Release clears selection and interrupts running tweens. Line and Column
 * hold the board anchor, with -1 meaning not placed.
 */
using System;
using ImmortalSword.Battle.Config;
using ImmortalSword.Battle.Enemy.Feature;
using ImmortalSword.Battle.Player;
using ImmortalSword.XLua.Data;
using SelmeTix.Tween;
using UnityEngine;

namespace ImmortalSword.Battle.Enemy
{
    public abstract class Unit : MonoBehaviour
    {
        [SerializeField]
        protected SpriteRenderer sprIcon;

        /// <summary>
        /// Raised through InvokeDeadEvent, either by a subclass or by Kill.
        /// </summary>
        public event Action<Unit> OnDead;
        protected Transform Trans;
        protected UnitData Info;
        protected MonsterConfig Config;
        protected MonsterFactory _headFactory;

        private ITweenPlayer _moveTween;
        private Vector3 _moveStart;
        private Vector3 _moveEnd;
        
        private bool _selectable;

        private ITweenPlayer _scaleTween;

        public uint CommonId => Info.id;
        public UnitType Type => (UnitType) Info.type;
        public int Size => Info.size;
        /// <summary>
        /// UnitBoard.Add skips a unit whose Column is already 0 or more, and Remove skips one whose
        /// Column is negative, so Column marks whether the unit is placed.
        /// </summary>
        public int Line { get; set; } = -1;
        public int Column { get; set; } = -1;
        public bool Selectable => _selectable;
        public virtual bool Alive => false;
        public virtual Collider2D Collider => null;
        /// <summary>
        /// Defaults to 0; ReviveReorder sorts monsters by this value.
        /// </summary>
        public virtual int Hp => 0;

        public Vector3 LocalPosition
        {
            get => Trans.localPosition;
            set => Trans.localPosition = value;
        }

        public Vector3 Position
        {
            get => Trans.position;
            set => Trans.position = value;
        }

        public bool Active
        {
            get => gameObject.activeSelf;
            set => gameObject.SetActive(value);
        }

        public abstract HitResult BeHit(Sword sword);

        /// <summary>
        /// BattleSystem.Args and MonsterFactory must be set before a unit is instantiated, since
        /// Awake reads them. The tweens are created once here and replayed for every move or show.
        /// </summary>
        protected virtual void Awake()
        {
            Trans = transform;
            Config = BattleSystem.Args.monster;
            _headFactory = BattleSystem.MonsterFactory;
            _moveTween = SimpleTween.EaseOut(UpdatePositionTween, Config.moveDuration, false);
            _scaleTween = SimpleTween.EaseOutBack(UpdateScaleTween, 0.18f, false);
        }

        public void MoveTo(Vector3 dest, bool playEffect = false)
        {
            // Move must run before PlayMoveEffect, which reads the start and end points it stores.
            Move(Trans.localPosition, dest);
            if (playEffect)
            {
                PlayMoveEffect();
            }
        }

        public void Move(Vector3 start, Vector3 end)
        {
            _moveStart = start;
            _moveEnd = end;
            _moveTween.Play();
        }

        public void DoShow()
        {
            _scaleTween.Play();
            Game.EffectPlayer.PlaySmoke(Position);
        }

        private void PlayMoveEffect()
        {
            // The effect faces from the destination back toward the start, in the unit's local
            // space.
            var rotation = Quaternion.LookRotation(Trans.InverseTransformDirection(_moveStart - _moveEnd));
            Game.EffectPlayer.PlayFeatureTrigger(FeatureType.FastMove, Trans, Vector3.zero, rotation, Config.moveDuration);
        }

        private void UpdatePositionTween(float t)
        {
            Trans.localPosition = Vector3.Lerp(_moveStart, _moveEnd, t);
        }

        private void UpdateScaleTween(float t)
        {
            // Scale equals the tween progress t, so the unit grows from 0 toward full size.
            Trans.localScale = Vector3.one * t;
        }

        public virtual bool OnHurt(int damage)
        {
            return false;
        }

        protected void InvokeDeadEvent()
        {
            OnDead?.Invoke(this);
        }

        protected virtual string Icon => Info.icon;

        /// <summary>
        /// Subclasses that override Icon must have their own state ready before calling this, since
        /// Icon is read here.
        /// </summary>
        public virtual void Initial(UnitData info)
        {
            Info = info;
            sprIcon.sprite = _headFactory.GetHeadIcon(Icon);
        }

        public bool IsType(int mask)
        {
            // Info.type is a bit index into the mask: type 3 tests 1 << 3, which is 8 (0b1000).
            return (mask & (1 << Info.type)) != 0;
        }

        public virtual void SetSelectable(bool value)
        {
            _selectable = value;
        }

        public virtual void Release()
        {
            SetSelectable(false);
            
            // Only tweens still playing are interrupted, so a pooled unit does not carry a move or
            // scale over into its next use.
            if (_moveTween.IsPlaying)
            {
                _moveTween.Interrupt(false);
            }

            if (_scaleTween.IsPlaying)
            {
                _scaleTween.Interrupt(false);
            }
        }

        public void Kill()
        {
            InvokeDeadEvent();
        }

        public virtual void OnRoundStart()
        {
        }
    }
}
