/*
 * Adds monster state and visuals on top of Unit. This covers clamped hp, a pooled border that
 * supplies the collider, a buff list, an optional skill feature, and tweens for hurt, scale,
 * dissolve, hp-bar hiding and being devoured. Tweens and the dissolve material are made once in
 * Awake, while each spawn from a pool calls Initial to take a border and feature, and then InitHp.
 * When AddHp reaches zero it raises OnDying and starts the death dissolve, and the dead event
 * fires only when that dissolve finishes. Release undoes all per-spawn state and returns the
 * border, so the instance can be reused.
 */
using System;
using UnityEngine;
using SelmeTix.Unity;
using SelmeTix.Tween;
using ImmortalSword.Battle.Enemy.Feature;
using ImmortalSword.XLua.Data;
using ImmortalSword.Battle.Buff;
using ImmortalSword.Common;


namespace ImmortalSword.Battle.Enemy {
    public class MonsterUnit : Unit, IBuffTarget {
        #region INSPECTOR

        [SerializeField] private SpriteRenderer sprHurt;
        [SerializeField] private Transform viewNode;
        [SerializeField] private Transform borderNode;
        [SerializeField] private Transform hpNode;
        [SerializeField] private ScrollNumber hpTween;
        [SerializeField] private GameObject selectableMark;
        [SerializeField] private Transform skillNode;
        [SerializeField] private SpriteRenderer skillIcon;
        [SerializeField] private Transform roundNode;
        [SerializeField] private TextMesh txtRound;
        [SerializeField] private Animator animator;

        #endregion
        
        #region OP

        /// <summary>
        /// The shader property id is looked up once and shared by every instance.
        /// </summary>
        private static readonly int DissolveSpeedId = Shader.PropertyToID("_DissolveSpeed");
        
        #endregion
        
        #region MEMBER

        // Factory
        private BorderFactory _factory;
        
        // Border
        private Border _border;

        // Feature
        private MonsterFeature _feature;
        
        // Buff List
        private BuffList _buffs;

        // The default material
        private Material _defaultMat;

        // The material used to monster death dissolve
        private Material _dissolveMat;

        // Scale Tween
        private ITweenPlayer _scaleTween;
        
        // Hurt Tween;
        private ITweenPlayer _hurtTween;

        // Dissolve Tween
        private ITweenPlayer _dissolveTween;

        // Hp Bar Hide Tween;
        private ITweenPlayer _hpHideTween;
        
        // Be Devour Tween
        private ITweenPlayer _beDevourTween;
        private Vector3 _beDevourStart;
        private Vector3 _beDevourTo;
        
        // Scale To
        private Vector3 _scaleTo;
        
        // Hp Text Scale
        private Vector3 _hpOriginScale;
        
        // View Node
        public Transform RoundNode => roundNode;
        public TextMesh TxtRound => txtRound;
        
        // Hp
        private int _hp;
        private int _maxHp;
        
        // Alpha Counter
        private int _alpha;
        
        #endregion
        
        #region Event
        
        public event Action OnSpawn;
        public event Action OnDying;
        
        #endregion

        #region Property
        
        public override int Hp => _hp;

        public int MaxHp => _maxHp;

        public Border UnitBorder => _border;

        public Animator UnitAnimator => animator;

        /// <summary>
        /// Alive and Dead are exact opposites, both taken from _hp.
        /// </summary>
        public override bool Alive => _hp > 0;

        public bool Dead => _hp <= 0;

        /// <summary>
        /// A monster without a feature reports FeatureType.None.
        /// </summary>
        public FeatureType FeatureType => _feature?.Type ?? FeatureType.None;
        #endregion
        #region MONO

        protected override void Awake() {
            base.Awake();

            _buffs = new BuffList(this);
            
            _factory = BattleSystem.BorderFactory;

            // The default material is captured once and put back on Release, and again after a
            // spawn dissolve ends.
            _defaultMat = sprIcon.sharedMaterial;
            _scaleTo = Vector3.one * Config.scaleTo;
            _hpOriginScale = hpNode.localScale;
            
            _scaleTween = SimpleTween.AnimationCurve(UpdateScaleTween, Config.scaleCurve, Config.scaleDuration);
            _hurtTween = SimpleTween.AnimationCurve(UpdateHurtTween, Config.hurtCurve, Config.hurtDuration);
            _dissolveTween = SimpleTween.EaseIn(UpdateDissolveTween, Config.dissolveDuration).Then(OnDissolveComplete);
            _hpHideTween = SimpleTween.Linear(UpdateHpHideTween, Config.hpHideDuration);
            _beDevourTween = SimpleTween.EaseOut(UpdateBeDevourTween, Config.beDevourDuration).Then(BeDevourComplete);
            
            // Each monster owns a copy of the dissolve material, so setting the dissolve value on
            // one does not change the others.
            _dissolveMat = new Material(Config.dissolveMat);
        }

        public override void Initial(UnitData info) {
            base.Initial(info);
            
            // A border is taken on every Initial and handed back in Release, and Collider is valid
            // only between those two calls.
            _border = _factory.RandomMake(Trans);
            _border.ViewNode.SetParent(borderNode, false);
            _border.ViewNode.localRotation = _border.LocalRotation;
            _border.SetSize(info.size);

            // The feature, the skill icon and the hidden round display are set up only when the
            // skill id is non-zero.
            if (Info.skill != 0) {
                if (roundNode) {
                    roundNode.localScale = Vector3.zero;
                }

                if (skillIcon) {
                    skillIcon.sprite = _headFactory.GetHeadIcon(Info.type_word);
                }

                _feature = BattleSystem.FeatureFactory.Create(this, Info.skill);
            }
            OnSpawn?.Invoke();
        }

        #endregion

        #region Hp

        public void InitHp(int value) {
            // The maximum is at least 1, so InitHp(0) or InitHp(-5) starts the monster with 1 hp.
            // The value is shown without a number tween.
            _maxHp = Math.Max(value, 1);
            SetHp(_maxHp, false);
        }
        
        #endregion

        #region Recycle

        public override void Release() {
            base.Release();
            
            // Revert to default material.
            sprIcon.sharedMaterial = _defaultMat;

            // Revert the hp bar's scale.
            hpNode.localScale = _hpOriginScale;
            
            // Clear Buffs
            _buffs.Clear();

            // Release Feature
            if (_feature != null) {
                BattleSystem.FeatureFactory.Recycle(_feature);
                _feature = null;
            }
            
            // Rollback all tweens if it hasn't complete yet.
            if (_scaleTween.IsPlaying) {
                // An interrupted tween does not restore its start state, so the scale and the hurt
                // color are reset by hand.
                _scaleTween.Interrupt(false);
                viewNode.localScale = Vector3.one;
            }

            if (_hurtTween.IsPlaying) {
                _hurtTween.Interrupt(false);
                sprHurt.color = Color.black;
            }
            
            if (_dissolveTween.IsPlaying) {
                _dissolveTween.Interrupt(false);
                _border.RevertMaterial();
                // Only OnDissolveComplete turns the collider back on, so an interrupted death
                // dissolve must do it here before the border goes back to its pool.
                _border.SetColliderEnable(true);
            }

            if (_hpHideTween.IsPlaying) {
                _hpHideTween.Interrupt(false);
            }

            if (_beDevourTween.IsPlaying) {
                _beDevourTween.Interrupt(false);
            }
            
            // Clear The Border
            _border.ViewNode.SetParent(_border.transform, false);
            _factory.Recycle(_border);
            _border = null;
        }

        #endregion

        #region Collider
        
        public override Collider2D Collider => _border.Collider;

        #endregion

        #region Border
        
        public void SetBorderType(BorderType type) {
            _border.SetType(type);
        }
        
        #endregion

        #region Hp Method

        /// <summary>
        /// The change is clamped to the range from -hp to maxHp - hp, and the amount actually
        /// applied is returned. For example, with hp 5 and max 10, -8 becomes -5, hp reaches 0, and
        /// OnDying fires with the dissolve starting. With the same values, +8 becomes +5. An
        /// already dead monster returns 0, so OnDying fires only once.
        /// </summary>
        public int AddHp(int value) {
            if (Dead) return 0;

            var total = _hp + value;
            if (total < 0) {
                value = -_hp;
            } else if (total > _maxHp) {
                value = _maxHp - _hp;
            }

            SetHp(_hp + value);

            if (Dead) {
                OnDying?.Invoke();
                PlayDeathDissolve();
            }

            return value;
        }

        private void SetHp(int value, bool isTween=true) {
            _hp = value;

            if (isTween) {
                hpTween.TweenTo(_hp);
            } else {
                hpTween.SetValue(_hp);
            }
        }
        #endregion
        
        #region Hit
        
        public override HitResult BeHit(Player.Sword sword) {
            return sword == null ? _border.BeHit() : _border.BeHit(sword.Position);
        }

        /// <summary>
        /// The scale and hurt effects play even when no hp is lost. The return value is true only
        /// when hp actually changed.
        /// </summary>
        public override bool OnHurt(int damage) {
            _scaleTween.Play();
            _hurtTween.Play();
            
            var realDmg = AddHp(-damage);
            return realDmg != 0;
        }
        
        private void UpdateScaleTween(float t) {
            // LerpUnclamped lets the configured curves overshoot past 0 and 1.
            viewNode.localScale = Vector3.LerpUnclamped(Vector3.one, _scaleTo, t);
        }

        private void UpdateHurtTween(float t) {
            sprHurt.color = Color.LerpUnclamped(Color.black, Config.hurtColor, t);
        }

        private void PlayDeathDissolve() {
            _border.SetMaterial(_dissolveMat);
            // The collider stays off through the whole death dissolve and is turned back on in
            // OnDissolveComplete or Release.
            _border.SetColliderEnable(false);
            sprIcon.sharedMaterial = _dissolveMat;
            
            _dissolveTween.Play();
            _hpHideTween.Play();
        }

        public void PlaySpawnDissolve() {
            _border.SetMaterial(_dissolveMat);
            sprIcon.sharedMaterial = _dissolveMat;
            
            // The spawn dissolve keeps the collider on. When it completes, the monster is still
            // alive, so only the materials are restored.
            _dissolveTween.Play(false, true); 
            _hpHideTween.Play(false, true);
        }

        public void BeDevour(Vector3 target) {
            _beDevourStart = Trans.localPosition;
            _beDevourTo = target;
            _beDevourTween.Play();
        }

        public void SetRotate(bool rotate) {
            if (rotate) {
                _border.Rotate();
            } else {
                _border.StopRotate();
            }
        }

        private void UpdateDissolveTween(float t) {
            _dissolveMat.SetFloat(DissolveSpeedId, t);
        }

        /// <summary>
        /// Spawn and death dissolves share this callback, and Alive tells them apart.
        /// </summary>
        private void OnDissolveComplete() {
            _border.RevertMaterial();
            
            if (Alive) {
                sprIcon.sharedMaterial = _defaultMat;
                return;
            }
            
            _border.SetColliderEnable(true);
            // The base dead event fires only after the death dissolve, so recycling waits for the
            // animation.
            InvokeDeadEvent();
        }

        private void UpdateBeDevourTween(float t) {
            transform.localPosition = Vector3.Lerp(_beDevourStart, _beDevourTo, t);
        }

        private void BeDevourComplete() {
            // When the devour tween ends, the fighting rule removes this monster.
            BattleSystem.FightingRule.Suicide(this);
        }

        private void UpdateHpHideTween(float t) {
            hpNode.localScale = Vector3.LerpUnclamped(_hpOriginScale, Vector3.zero, t);
        }
        #endregion

        #region Selectable

        public override void SetSelectable(bool value) {
            base.SetSelectable(value);
            selectableMark.SetActive(value);
        }
        
        #endregion

        #region Alpha

        private Color ChangeColorAlpha(Color c, float alpha) {
            c.a = alpha;
            return c;
        }
        
        /// <summary>
        /// Alpha is applied to the icon and to every SpriteRenderer under the border's view node.
        /// </summary>
        private void SetAlpha(float value) {
            if (sprIcon != null) {
                sprIcon.color = ChangeColorAlpha(sprIcon.color, value);
            }

            if (_border != null) {
                var srs = _border.ViewNode.GetComponentsInChildren<SpriteRenderer>();
                for (var i = 0; i < srs.Length; ++i) {
                    var sr = srs[i];
                    sr.color = ChangeColorAlpha(sr.color, value);
                }
            }
        }

        /// <summary>
        /// While half transparent, the collider becomes a trigger.
        /// </summary>
        private void SetAlphaEnable(bool value) {
            if (Collider != null) {
                Collider.isTrigger = value;
            }
            SetAlpha(value ? 0.5f : 1f);
        }

        /// <summary>
        /// The counter lets several sources overlap. Only the first AddAlpha and the RemoveAlpha
        /// that brings it back to zero change the look; after two adds, one remove keeps the
        /// monster at 0.5 alpha.
        /// </summary>
        public void AddAlpha() {
            _alpha++;
            if (_alpha == 1) {
                SetAlphaEnable(true);
            }
        }

        public void RemoveAlpha() {
            _alpha--;
            if (_alpha == 0) {
                SetAlphaEnable(false);
            }
        }
        #endregion

        #region Skill
        
        public void SetFeatureEnable(bool enable) {
            _feature?.SetEnable(enable);
        }
        
        #endregion

        #region Buff

        /// <summary>
        /// Without rounds the buff lasts until it is removed.
        /// </summary>
        public void AddBuff(BuffType type, int rounds = -1, int arg0 = 0, int arg1 = 0) {
            // Group 0 is used for buffs added without a group.
            _buffs.Add(type, 0, rounds, arg0, arg1);
        }

        public void AddGroupBuff(BuffType type, int group, int rounds = -1, int arg0=0, int arg1=0) {
            _buffs.Add(type, group, rounds, arg0, arg1);
        }

        public void RemoveBuff(BuffType type) {
            _buffs.Remove(type);
        }

        public void RemoveGroupBuff(BuffType type, int group) {
            _buffs.Remove(type, group);
        }

        public override void OnRoundStart() {
            // All buffs are triggered once at the start of each round, through the legion's
            // OnRoundStart.
            _buffs.Trigger();
        }
        #endregion

    }
}
