/*
 * Groups the serialized battle settings for the scene, the immortal, monsters, swords and sounds
 * on one component. Awake works out the scene layout from the screen, so the derived SceneConfig
 * properties hold real values only after it runs.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace ImmortalSword.Battle.Config
{
    /// <summary>
    /// 战斗配置
    /// </summary>
    public class BattleArgs : MonoBehaviour
    {
        public SceneConfig scene;
        public ImmortalConfig immortal;
        public MonsterConfig monster;
        public SwordConfig sword;
        public SoundConfig sound;

        private void Awake()
        {
            // Anything that reads Size, CellSize, MatrixSize or VerticalMargin before this runs
            // sees default zero values.
            scene.Initial();
        }
    }

    [Serializable]
    public class ImmortalConfig
    {
        /// <summary>
        /// These are read-only views of private serialized fields, whose initialisers act as
        /// defaults.
        /// </summary>
        public float SwordSurroundRadius => swordSurroundRadius;
        public float EmitInterval => emitInterval;
        public float SurroundPeriod => surroundPeriod;
        public float RecycleTimeout => recycleTimeout;
        [SerializeField] private float swordSurroundRadius = 0.5f;
        [SerializeField] private float emitInterval = 0.5f;
        [SerializeField] private float surroundPeriod = 3f;
        [SerializeField] private float recycleTimeout = 5;
    }
    
    [Serializable]
    public class MonsterConfig
    {
        public Material dissolveMat;
        public Color hurtColor = Color.black;
        public AnimationCurve scaleCurve;
        public float scaleDuration;
        public float scaleTo;
        public AnimationCurve hurtCurve;
        public float hurtDuration;
        public float dissolveDuration;
        public float hpHideDuration;
        public float moveDuration;
        public float beDevourDuration;
    }
    
    [Serializable]
    public class SceneConfig
    {
        /// <summary>
        /// These are set only by Initial.
        /// </summary>
        public Vector2 Size { get; private set; }
        public Vector2 CellSize { get; private set; }
        public Vector2Int MatrixSize { get; private set; }
        public float VerticalMargin { get; private set; }
        public int EnemyLines => enemyLines;

        [SerializeField] private float width;
        [SerializeField] private float maxVerticalMargin;
        [SerializeField] private float minCellHeight;
        [SerializeField] private int matrixColumns;
        [SerializeField] private int enemyLines;
        [SerializeField] private int playerLines;

        /// <summary>
        /// For example, a 1080×1920 screen with width 10 gives height 17.78. With 5 enemy and 3
        /// player lines (8 lines) and minCellHeight 1.5, minFieldHeight is 12. The margin is
        /// (17.78-12)/2 = 2.89, clamped to a maxVerticalMargin of 2. With matrixColumns 10, the
        /// cell size is (1, (17.78-4)/8 = 1.72).
        /// </summary>
        public void Initial()
        {
            // The float cast avoids integer division; 1920 / 1080 would otherwise give 1.
            var proportion = (float)Screen.height / Screen.width;
            var height = width * proportion;
            var lines = enemyLines + playerLines;
            var minFieldHeight = minCellHeight * lines;
            // If the lines need more height than the screen offers, the margin clamps to 0 and the
            // cells end up shorter than minCellHeight.
            var verticalMargin = Mathf.Clamp((height - minFieldHeight) * 0.5f, 0, maxVerticalMargin);
            Size = new Vector2(width, height);
            MatrixSize = new Vector2Int(matrixColumns, lines);
            // Because this is float division, a matrixColumns or line total of zero yields
            // infinity instead of throwing an exception.
            CellSize = new Vector2(width / matrixColumns, (height - verticalMargin * 2) / lines);
            VerticalMargin = verticalMargin;
            Debug.Log($"Margin = {verticalMargin}, cell height = {CellSize.y}");
        }
    }

    [Serializable]
    public class SoundConfig
    {
        public uint[] swordEmits;
        public uint[] swordHits;
        /// <summary>
        /// Data saved under the old field name still loads into this field.
        /// </summary>
        [FormerlySerializedAs("swordWeaknessHits")] public uint swordWeaknessHit;
        public uint[] swordDefenseHits;
        public uint[] lightningHits;
        public uint[] deaths;
        public uint[] mirrorHits;
        public uint[] swordRecycles;

        public uint chainHit;
        public uint fatalHit;
        
        public uint fireTrigger;
        public uint tornadoTrigger;
        public uint frozen;
        
        public uint devour;
        
        public uint battleWin;
        public uint battleLose;
    }

    [Serializable]
    public class SwordConfig
    {
        public float radius;
        public float trailTime;
        public float emitScale;
        public float scaleDuration;
        public float emitSpeed;
        public float recycleMinSpeed;
        public float recycleAngleSpeed;
        public float recycleSlowdown;
        public float bezierFactor1;
        public float bezierFactor2;
        public float runeTriggerInterval;
    }
}
