/*
 * Each combo on a non-boss monster raises a wind wall across the sword's line, or renews the wall
 * already there, for PersistRounds rounds. A wall is a pooled trigger box as wide as the scene.
 * Any monster-layer collider that enters it takes damage equal to a percentage of that monster's
 * current hp. Each round the walls count down, and expired ones stop emitting and go back to the
 * pool. Release tears down the pool, the template object and its root.
 */
using ImmortalSword.Battle.Config;
using ImmortalSword.Battle.Enemy;
using ImmortalSword.Media;
using SelmeTix.Unity;
using UnityEngine;
using Object = UnityEngine.Object;
using TriggerTimes = ImmortalSword.Battle.Enemy.FightingRule.TriggerTimes;
using Sword = ImmortalSword.Battle.Player.Sword;

namespace ImmortalSword.Battle.Player.Rune
{
    public class WindWallTask : ComboTask
    {
        /// <summary>
        /// At most 16 trigger objects are kept in the pool.
        /// </summary>
        private const int MaxPoolSize = 16;

        private readonly Transform _triggerRoot;
        private readonly EnterTrigger2D _prefab;
        private readonly PrefabPool<EnterTrigger2D> _triggerPool;
        private readonly System.Action<Collider2D> _onMonsterEnter;
        /// <summary>
        /// One slot per enemy line, indexed by board line. A slot with Rounds 0 holds no wall.
        /// </summary>
        private readonly WindWall[] _wallSlots;
        
        public WindWallTask(RuneEntity entity, TaskInfo info) : base(entity, info)
        {
            SceneConfig config = BattleSystem.Args.scene;
            _triggerRoot = CreateTriggersRoot();
            // The box spans the scene's width and 80% of a cell's height. For example, a cell
            // height of 1.5 gives 1.2.
            _prefab = CreateTriggerPrefab(config.Size.x, config.CellSize.y * 0.8f);
            _triggerPool = new PrefabPool<EnterTrigger2D>(_triggerRoot, _prefab, MaxPoolSize);
            _onMonsterEnter = OnMonsterEnter;
            _wallSlots = new WindWall[config.EnemyLines];
        }

        private Transform CreateTriggersRoot()
        {
            var go = new GameObject("WindWalls");
            // Created inactive, so the template made under it is inactive too and never fires
            // triggers itself.
            go.SetActive(false);
            return go.transform;
        }

        private EnterTrigger2D CreateTriggerPrefab(float width, float height)
        {
            var go = new GameObject("WindWall");
            go.transform.SetParent(_triggerRoot);
            var box = go.AddComponent<BoxCollider2D>();
            box.size = new Vector2(width, height);
            box.isTrigger = true;
            var enter = go.AddComponent<EnterTrigger2D>();
            // The trigger reacts only to colliders on the Monster layer.
            enter.SetLayerMask(1 << CustomLayer.Monster);
            // The Rigidbody2D is fetched, not added, so it must already exist once EnterTrigger2D
            // is added. Setting it kinematic keeps physics from moving the wall.
            go.GetComponent<Rigidbody2D>().isKinematic = true;
            return enter;
        }

        /// <summary>
        /// Only slots with rounds left still hold a live trigger and effect. Those are stopped,
        /// recycled and unsubscribed before the pool, the template and the root are destroyed.
        /// </summary>
        protected override void OnRelease()
        {
            int size = _wallSlots.Length;
            for (int i = 0; i < size; i++)
            {
                ref WindWall wall = ref _wallSlots[i];
                if (wall.Rounds > 0)
                {
                    Effect.Stop(wall.Effect);
                    _triggerPool.Recycle(wall.Trigger);
                    wall.Trigger.OnTrigger -= _onMonsterEnter;
                }
            }
            _triggerPool.Clear();
            Object.Destroy(_prefab.gameObject);
            Object.Destroy(_triggerRoot.gameObject);
        }

        protected override void OnAchieveCombo(Sword sword, MonsterUnit monster)
        {
            // 不封印BOSS
            if (monster.IsBoss)
                return;

            Legion.GetCell(sword.Position, out int line, out int col);
            // Maps the legion line to a slot index; a line outside the board is ignored.
            int idx = Legion.ToBoardLine(line);
            if (idx < 0 || idx >= _wallSlots.Length)
                return;

            ref WindWall wall = ref _wallSlots[idx];
            // A line that already has a wall only gets its rounds renewed, so there is never a
            // second trigger on the same line.
            if (wall.Rounds > 0)
            {
                ResetWall(ref wall);
            }
            else
            {
                SpawnWall(ref wall, line);
            }
        }

        private void ResetWall(ref WindWall wall)
        {
            wall.Rounds = Info.PersistRounds;
        }

        private void SpawnWall(ref WindWall wall, int ln)
        {
            // The trigger is placed at the line's center, and the effect is parented to it so the
            // two move together.
            Vector2 pos = Legion.LineCenter(ln);
            wall.Trigger = _triggerPool.Get(pos);
            wall.Trigger.OnTrigger += _onMonsterEnter;
            wall.Effect = Effect.PlayOnParent(Entity.Effect, wall.Trigger.transform);
            wall.Rounds = Info.PersistRounds;
        }

        protected override void RoundPassiveTask()
        {
            int size = _wallSlots.Length;
            for (int i = 0; i < size; i++)
            {
                ref WindWall wall = ref _wallSlots[i];
                // Empty slots are skipped, so the count never goes below zero.
                if (wall.Rounds == 0)
                    continue;
                // With PersistRounds 2, the wall survives the first round tick and ends on the
                // second.
                if (--wall.Rounds <= 0)
                {
                    Effect.StopEmit(wall.Effect);
                    // Zeroing the effect id and nulling the trigger mark the slot as empty.
                    wall.Effect = 0;

                    _triggerPool.Recycle(wall.Trigger);
                    wall.Trigger.OnTrigger -= _onMonsterEnter;
                    wall.Trigger = null;
                }
            }
        }

        private void OnMonsterEnter(Collider2D collider)
        {
            if (Legion.GetUnit(collider) is not MonsterUnit monster)
                return;
            // Damage is a percentage of the monster's current hp, rounded up. For example, hp 80
            // with Argument 25 gives 20.
            int damage = Mathf.CeilToInt(monster.Hp * Info.Argument / 100f);
            FightingRule.HurtMonster(monster, damage);
        }

        /// <summary>
        /// Kept in an array and always accessed by ref, so changes land in the slot itself.
        /// </summary>
        private struct WindWall
        {
            public EnterTrigger2D Trigger;
            public uint Effect;
            public int Rounds;

            public WindWall(EnterTrigger2D trigger, uint effect, int rounds)
            {
                Trigger = trigger;
                Effect = effect;
                Rounds = rounds;
            }
        }
    }
}
