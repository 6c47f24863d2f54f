/*
 * Each combo lays a spider web on the sword's cell, or renews the web already there, for
 * PersistRounds rounds. Each round the webs count down, and expired ones stop emitting and are
 * removed. When a hit lands on a monster whose cell or neighbor cells hold a web, a percentage of
 * that damage passes to the monster on each web cell and to that monster's neighbors. A helper set
 * makes sure each monster takes at most one transferred hit per incoming hit.
 */
using System.Collections.Generic;
using System.Linq;
using ImmortalSword.Battle.Enemy;
using ImmortalSword.Battle.Config;
using ImmortalSword.Media;
using SelmeTix.Algorithm;
using UnityEngine;
using Object = UnityEngine.Object;
using Sword = ImmortalSword.Battle.Player.Sword;

namespace ImmortalSword.Battle.Player.Rune
{
    public class SpiderWebTask : ComboTask
    {
        private readonly Dictionary<int, SpiderWeb> _webMap;
        private readonly HashSet<MonsterUnit> _helperSet;
        private readonly int _maxColumn;

        public SpiderWebTask(RuneEntity entity, TaskInfo info) : base(entity, info)
        {
            SceneConfig config = BattleSystem.Args.scene;
            _maxColumn = config.MatrixSize.x;
            _webMap = new Dictionary<int, SpiderWeb>();
            _helperSet = new HashSet<MonsterUnit>();
        }

        /// <summary>
        /// Unsubscribes from hit damage, stops every web effect at once and forgets all webs.
        /// </summary>
        protected override void OnRelease()
        {
            FightingRule.OnHitDamage -= OnHitDamage;
            foreach (var item in _webMap)
            {
                Effect.Stop(item.Value.Effect);
            }
            _webMap.Clear();
        }

        protected override void OncePassiveTask()
        {
            // The base step runs first, then the hit handler is subscribed.
            base.OncePassiveTask();

            FightingRule.OnHitDamage += OnHitDamage;
        }

        protected override void OnAchieveCombo(Sword sword, MonsterUnit monster)
        {
            Legion.GetCell(sword.Position, out int line, out int col);
            Vector2 pos = Legion.CellLocalPosition(line, col);
            int key = line * _maxColumn + col;

            // A web already on the cell only has its rounds renewed; otherwise a new effect is
            // spawned.
            if (_webMap.TryGetValue(key, out SpiderWeb web))
                ResetWeb(ref web, pos);
            else
                web = SpawnWeb(pos);

            // SpiderWeb is a struct, so the updated copy must be written back into the map.
            _webMap[key] = web;
        }

        private void ResetWeb(ref SpiderWeb web, Vector2 pos)
        {
            web.Rounds = Info.PersistRounds;
        }

        private SpiderWeb SpawnWeb(Vector3 pos)
        {
            return new SpiderWeb
            {
                Effect = Effect.PlayOnParent(Entity.Effect, Legion.MovableNode, pos),
                Rounds = Info.PersistRounds
            };
        }

        protected override void RoundPassiveTask()
        {
            var keys = _webMap.Keys;
            for (int i = keys.Count - 1; i >= 0; i--)
            {
                int key = keys.ElementAt(i);
                SpiderWeb web = _webMap.Values.ElementAt(i);
                // Each web loses a round here. At zero its effect stops emitting and the entry is
                // removed; otherwise the lowered count is stored back.
                if (--web.Rounds > 0)
                {
                    _webMap[key] = web;
                }
                else
                {
                    Effect.StopEmit(web.Effect);
                    _webMap.Remove(key);
                }
            }
        }

        private void OnHitDamage(Sword sword, Enemy.Unit unit, int damage)
        {
            if (unit is not MonsterUnit target)
                return;

            // The target is marked first, so it takes no transferred damage from its own hit.
            _helperSet.Add(target);

            // 本怪物位置上是否存在蜘蛛网
            Legion.GetCell(sword.Position, out int line, out int col);
            int key = line * _maxColumn + col;
            if (_webMap.ContainsKey(key))
                TransferDamage(line, col, damage);

            // 周围怪物位置上是否存在蜘蛛网
            foreach (var cell in Legion.NeighborCells(unit))
            {
                // Neighbor cells carry the column in x and the line in y.
                key = cell.y * _maxColumn + cell.x;
                if (_webMap.ContainsKey(key))
                {
                    TransferDamage(cell.y, cell.x, damage);
                }
            }

            // Cleared so the next hit starts with no monsters marked.
            _helperSet.Clear();
        }

        private void TransferDamage(int ln, int col, int damage)
        {
            // The percentage is taken from the original hit each time and rounded up. For example,
            // 20 damage with Argument 50 gives 10.
            damage = Mathf.CeilToInt(damage * Info.Argument / 100f);
            MonsterUnit monster = Legion.GetMonster(ln, col);
            if (monster != null && !_helperSet.Contains(monster))
            {
                _helperSet.Add(monster);
                FightingRule.HurtMonster(monster, damage);
            }

            // 本体怪物周围的其他怪物受到伤害
            foreach (MonsterUnit item in Legion.NeighborMonsters(ln, col, 1))
            {
                if (_helperSet.Contains(item))
                    continue;
                _helperSet.Add(item);
                FightingRule.HurtMonster(item, damage);
            }
        }

        /// <summary>
        /// A value type: changes made to a copy are lost unless the copy is stored back into
        /// _webMap.
        /// </summary>
        private struct SpiderWeb
        {
            public uint Effect;
            public int Rounds;

            public SpiderWeb(uint effect, int rounds)
            {
                Effect = effect;
                Rounds = rounds;
            }
        }
    }
}
