using UnityEngine;
using SelmeTix.Tween;
using ImmortalSword.Battle.Buff;
using ImmortalSword.Battle.Config;

namespace ImmortalSword.Battle.Player
{
    /// <summary>
    /// 飞剑. Idle and ready swords circle the hero. An emitted sword tweens to the first contact
    /// point that the aim predicted, hitting the props on the way, then flies under physics: it
    /// reflects off Wall and Monster colliders, hits monsters and props through the FightingRule,
    /// and flies back to the hero once it reaches the Recycle layer. The Immortal is told when it
    /// is back.
    /// </summary>
    [RequireComponent(typeof(Rigidbody2D), typeof(CircleCollider2D))]
    public class Sword : MonoBehaviour, IBuffTarget
    {
        // 【模型】 scaled up on emission; the root keeps the collider at the aim radius
        [SerializeField] private Transform model;

        private Transform _trans;
        private Rigidbody2D _body;
        private TrailRenderer[] _trails;
        private SwordConfig _config;
        private BuffList _buffs;
        private Vector3 _modelScale;

        private SwordState _state;
        private Vector2 _direction;
        private int _damage;
        private float _reinforce;

        // emission tween, from the emit point to the first contact point
        private ITweenPlayer _emitTween;
        private ITweenPlayer _scaleTween;
        private Vector3 _emitStart;
        private Vector3 _emitEnd;

        // flight back to the hero along a cubic bezier
        private bool _recycling;
        private Vector3 _p0;
        private Vector3 _p1;
        private Vector3 _p2;
        private Vector3 _p3;
        private float _recycleLength;
        private float _recycleProgress;
        private float _recycleSpeed;
        private float _recycleTime;

        /// <summary>
        /// SwordFactory slot index; Recycle finds the pool with it.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Made by a split: it never splits again and goes back to its pool when it is home.
        /// </summary>
        public bool IsCopy { get; private set; }

        public SwordState State => _state;

        /// <summary>
        /// Base damage with the reinforce bonus, truncated: 15 at ratio 0.5 gives 22.
        /// </summary>
        public int Damage => (int)(_damage * (1 + _reinforce));

        public Vector3 Position => _trans.position;

        public Vector3 LocalPosition => _trans.localPosition;

        public Vector3 Direction => _direction;

        private void Awake()
        {
            _trans = transform;
            _body = GetComponent<Rigidbody2D>();
            _trails = GetComponentsInChildren<TrailRenderer>(true);
            _config = BattleSystem.Args.sword;
            _buffs = new BuffList(this);
            _modelScale = model.localScale;
            _direction = Vector2.up;

            // The flight must keep to the fat line of the aim preview.
            GetComponent<CircleCollider2D>().radius = _config.radius;
            _body.simulated = false;
            foreach (var trail in _trails)
            {
                trail.time = _config.trailTime;
            }

            // The duration is given on every Play, from the distance to the contact point.
            _emitTween = SimpleTween.Linear(UpdateEmitTween, 0f).Then(StartPhysics);
            _scaleTween = SimpleTween.EaseOut(UpdateScaleTween, _config.scaleDuration);
        }

        public void InitDamage(int damage)
        {
            _damage = damage;
            _reinforce = 0;
            IsCopy = false;
        }

        /// <summary>
        /// Sets the bonus ratio, it does not add to it; 0 clears it.
        /// </summary>
        public void Reinforce(float ratio)
        {
            _reinforce = ratio;
        }

        #region Buff

        public void AddBuff(BuffType type, int rounds, int arg0 = 0, int arg1 = 0)
        {
            _buffs.Add(type, 0, rounds, arg0, arg1);
        }

        public void RemoveBuff(BuffType type)
        {
            _buffs.Remove(type);
        }

        /// <summary>
        /// Buffs tick once at the start of each player round.
        /// </summary>
        public void OnRoundStart()
        {
            _buffs.Trigger();
        }

        /// <summary>
        /// Makes this sword a copy of the other one, with the same buffs.
        /// </summary>
        public void CopyFrom(Sword other)
        {
            IsCopy = true;
            _buffs.Inherit(other._buffs);
        }

        #endregion

        #region Flight

        public void Ready()
        {
            _state = SwordState.Ready;
        }

        /// <summary>
        /// Idle and ready swords circle the center; swords out in the field are left alone.
        /// </summary>
        public void Surround(Vector3 center, float radius, float angle)
        {
            if (_recycling || _state == SwordState.EmitTween || _state == SwordState.EmitPhysic)
                return;

            var rotation = Quaternion.Euler(0, 0, angle);
            _trans.position = center + rotation * Vector3.up * radius;
            _trans.rotation = rotation;
        }

        /// <summary>
        /// Leaves from start and tweens to hitPoint at emit speed, then flies on under physics.
        /// </summary>
        public void Emit(Vector3 start, Vector2 hitPoint, Vector2 direction)
        {
            _state = SwordState.EmitTween;
            _trans.position = start;
            SetDirection(direction);
            ClearTrails();

            // Carried by the tween, the body meets the props on the way (see OnTriggerEnter2D).
            _body.isKinematic = true;
            _body.simulated = true;
            _emitStart = start;
            _emitEnd = new Vector3(hitPoint.x, hitPoint.y, start.z);
            _scaleTween.Play();
            _emitTween.Play(false, Vector3.Distance(_emitStart, _emitEnd) / _config.emitSpeed);
        }

        /// <summary>
        /// Flies under physics at once from where it stands (added and split swords).
        /// </summary>
        public void Fly(Vector3 direction)
        {
            SetDirection(direction);
            ClearTrails();
            model.localScale = _modelScale * _config.emitScale;
            StartPhysics();
        }

        /// <summary>
        /// Points the flying sword in a new direction; the flight goes on.
        /// </summary>
        public void Reflect(Vector3 dir)
        {
            SetDirection(dir);
        }

        private void SetDirection(Vector2 dir)
        {
            _direction = dir.normalized;
            _trans.rotation = Quaternion.LookRotation(Vector3.forward, _direction);
            if (_state == SwordState.EmitPhysic)
            {
                _body.velocity = _direction * _config.emitSpeed;
            }
        }

        private void UpdateEmitTween(float t)
        {
            _trans.position = Vector3.Lerp(_emitStart, _emitEnd, t);
        }

        private void UpdateScaleTween(float t)
        {
            model.localScale = _modelScale * Mathf.Lerp(1, _config.emitScale, t);
        }

        private void StartPhysics()
        {
            _state = SwordState.EmitPhysic;
            _body.isKinematic = false;
            _body.simulated = true;
            _body.velocity = _direction * _config.emitSpeed;
        }

        private void StopPhysics()
        {
            _body.velocity = Vector2.zero;
            _body.simulated = false;
        }

        private void FixedUpdate()
        {
            // Constant speed along the own direction, whatever the contacts did to the body.
            if (_state == SwordState.EmitPhysic)
            {
                _body.velocity = _direction * _config.emitSpeed;
            }
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            if (_state != SwordState.EmitPhysic)
                return;

            var contact = collision.GetContact(0);
            OnContact(collision.collider, contact.point, contact.normal);
        }

        /// <summary>
        /// Trigger colliders (props, translucent monsters) are passed through. On the emit tween only the
        /// props count: the tween ends at the first wall or monster.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D other)
        {
            if (_state != SwordState.EmitPhysic
                && (_state != SwordState.EmitTween || other.gameObject.layer != CustomLayer.Prop))
                return;

            OnContact(other, _trans.position, Vector2.zero);
        }

        private void OnContact(Collider2D other, Vector2 point, Vector2 normal)
        {
            var layer = other.gameObject.layer;
            if (layer == CustomLayer.Recycle)
            {
                FlyBack();
                return;
            }

            // Reflects as the aim preview does, only when heading into the surface.
            if ((layer == CustomLayer.Wall || layer == CustomLayer.Monster)
                && Vector2.Dot(_direction, normal) < 0)
            {
                SetDirection(Vector2.Reflect(_direction, normal));
            }

            if (layer == CustomLayer.Monster)
            {
                Game.EffectPlayer.PlayHit(point, _direction);
            }

            // The hit comes last: it may end the volley and call the sword home.
            if (layer == CustomLayer.Monster || layer == CustomLayer.Prop)
            {
                BattleSystem.FightingRule.HitUnit(this, other);
            }
        }

        #endregion

        #region Recycle

        /// <summary>
        /// Flies back to the hero's emit point: it leaves along its heading (bezierFactor1 of the
        /// distance) and comes in from between that point and the hero (bezierFactor2). The speed
        /// starts at emit speed and drops by recycleSlowdown a second down to recycleMinSpeed; the
        /// sword spins at recycleAngleSpeed degrees a second.
        /// </summary>
        public void FlyBack()
        {
            _emitTween.Interrupt();
            StopPhysics();
            _state = SwordState.Idle;
            _recycling = true;

            _p0 = _trans.position;
            _p3 = BattleSystem.Immortal.EmitPoint;
            var distance = Vector3.Distance(_p0, _p3);
            _p1 = _p0 + (Vector3)_direction * (distance * _config.bezierFactor1);
            _p2 = Vector3.Lerp(_p3, _p1, _config.bezierFactor2);
            // Chord and control polygon averaged: close enough for the speed.
            _recycleLength = (Vector3.Distance(_p0, _p1) + Vector3.Distance(_p1, _p2)
                              + Vector3.Distance(_p2, _p3) + distance) * 0.5f;
            _recycleProgress = 0;
            _recycleSpeed = _config.emitSpeed;
            _recycleTime = 0;
        }

        private void Update()
        {
            if (_recycling)
            {
                UpdateRecycle(Time.deltaTime);
            }
        }

        private void UpdateRecycle(float deltaTime)
        {
            _recycleTime += deltaTime;
            _recycleSpeed = Mathf.Max(_recycleSpeed - _config.recycleSlowdown * deltaTime, _config.recycleMinSpeed);
            _recycleProgress += _recycleSpeed * deltaTime / _recycleLength;
            // A flight back that lasts too long ends at once.
            if (_recycleProgress >= 1 || _recycleTime >= BattleSystem.Args.immortal.RecycleTimeout)
            {
                Arrive();
                return;
            }

            var t = _recycleProgress;
            var u = 1 - t;
            _trans.position = u * u * u * _p0 + 3 * u * u * t * _p1 + 3 * u * t * t * _p2 + t * t * t * _p3;
            _trans.Rotate(0, 0, _config.recycleAngleSpeed * deltaTime);
        }

        /// <summary>
        /// Home: the sword stops where it is and the Immortal counts it back.
        /// </summary>
        public void Arrive()
        {
            Stop();
            BattleSystem.Immortal.OnSwordBack(this);
        }

        private void Stop()
        {
            _emitTween.Interrupt();
            _scaleTween.Interrupt();
            StopPhysics();
            _state = SwordState.Idle;
            _recycling = false;
            model.localScale = _modelScale;
            ClearTrails();
        }

        private void ClearTrails()
        {
            foreach (var trail in _trails)
            {
                trail.Clear();
            }
        }

        /// <summary>
        /// Stops the sword and drops its buffs, before it goes back to its pool or a battle ends.
        /// </summary>
        public void Release()
        {
            Stop();
            _buffs.Clear();
        }

        #endregion
    }
}
