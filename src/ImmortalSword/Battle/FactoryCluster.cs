/*
 * Holds the battle's factories, which BattleSystem exposes. The monster, border, sword and damage
 * factories are assigned in the Inspector; the feature, prop, rune and buff factories are plain
 * objects created in Awake, so their properties are null until Awake runs.
 */
using UnityEngine;
using ImmortalSword.Battle.Player.Rune;
using ImmortalSword.Battle.Buff;
using ImmortalSword.Battle.Damage;
using ImmortalSword.Battle.Enemy.Feature;
using ImmortalSword.Battle.Enemy.Prop;

namespace ImmortalSword.Battle
{
    /// <summary>
    /// 以下工厂已经整合到FactoryCluster中，方便随时切换Prefab，统一管理。
    /// </summary>

    public class FactoryCluster : MonoBehaviour
    {
        /// <summary>
        /// Serialized references; if one is left unset in the scene, the matching BattleSystem
        /// property returns null.
        /// </summary>
        [SerializeField] private Enemy.MonsterFactory monster;
        public Enemy.MonsterFactory Monster { get { return monster; } }

        [SerializeField] private Enemy.BorderFactory border;
        public Enemy.BorderFactory Border { get { return border; } }

        [SerializeField] private Player.SwordFactory sword;
        public Player.SwordFactory Sword { get { return sword; } }

        [SerializeField] private DamageFactory damage;
        public DamageFactory Damage { get { return damage; } }

        private FeatureFactory _feature;
        public FeatureFactory Feature { get { return _feature; } }

        private PropFactory _prop;
        public PropFactory Prop { get { return _prop; } }

        private RuneFactory _rune;
        public RuneFactory Rune { get { return _rune; } }

        private BuffFactory _buff;
        public BuffFactory Buff { get { return _buff; } }
        
        /// <summary>
        /// Awake runs once per component, so these four factories exist for as long as this object
        /// does.
        /// </summary>
        private void Awake()
        {
            _feature = new FeatureFactory();
            _prop = new PropFactory();
            _rune = new RuneFactory();
            _buff = new BuffFactory();
        }
    }
}
