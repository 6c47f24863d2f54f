/*
 * Keeps a group buff on the owning monster and every monster next to it, re-checking that set
 * whenever the monster legion adds monsters or reorders. Each check builds the new covered set in
 * the back set while comparing it against the front set, which holds the monsters covered now.
 * Monsters that are new get the buff and a death handler. Monsters that dropped out lose both. The
 * sets are then swapped. ImmobilityFeature in the same file holds swords that hit its monster and
 * lets each go after a set number of rounds.
 */
using System;
using System.Collections.Generic;
using ImmortalSword.Battle.Config;
using ImmortalSword.Battle.Buff;

namespace ImmortalSword.Battle.Enemy.Feature
{
    public class HaloFeature : MonsterFeature
    {
        /// <summary>
        /// One shared rule object serves every halo: it holds no state, and each halo passes in its
        /// own action, so Uninstall must get the same action that Install got.
        /// </summary>
        private class HaloTrigger : ITriggerRule
        {
            public void Install(MonsterUnit monster, Action action)
            {
                // The action is subscribed to both legion events, so any placement change re-runs
                // the halo's neighbor check.
                BattleSystem.MonsterLegion.OnAddMonsters += action;
                BattleSystem.MonsterLegion.OnReorder += action;
            }

            public void Uninstall(MonsterUnit monster, Action action)
            {
                BattleSystem.MonsterLegion.OnAddMonsters -= action;
                BattleSystem.MonsterLegion.OnReorder -= action;
            }
        }

        private static readonly HaloTrigger HaloTriggerRule = new();
        /// <summary>
        /// The counter is shared by all HaloFeature instances, so each new instance takes the next
        /// value: the first gets 1, the second 2, and so on.
        /// </summary>
        private static int _nextGroup = 1;

        /// <summary>
        /// The group id passed to AddGroupBuff and RemoveGroupBuff, which differs between any two
        /// halo instances.
        /// </summary>
        private readonly int _group = _nextGroup++;
        /// <summary>
        /// Stored once so every += and -= on OnDead uses the same delegate object.
        /// </summary>
        private readonly Action<Unit> _onMonsterDead;
        
        /// <summary>
        /// The front set holds the monsters that currently carry this halo's buff; the back set is
        /// scratch space, filled during OnTrigger and empty between calls.
        /// </summary>
        private HashSet<MonsterUnit> _foreCoverSet;
        private HashSet<MonsterUnit> _backCoverSet;
        
        protected override ITriggerRule TriggerRule => HaloTriggerRule;
        /// <summary>
        /// None unless a subclass overrides it; subclasses supply the buff type here and its
        /// arguments in GetBuffArguments.
        /// </summary>
        protected virtual BuffType BuffType => BuffType.None;

        protected HaloFeature()
        {
            _onMonsterDead = OnMonsterDead;
            _foreCoverSet = new HashSet<MonsterUnit>();
            _backCoverSet = new HashSet<MonsterUnit>();
        }

        protected override void OnTrigger()
        {
            var monsters = BattleSystem.MonsterLegion.NeighborMonsters(MonsterUnit.Line, MonsterUnit.Column,
                MonsterUnit.Size);

            // The owning monster counts as covered too, so the halo also buffs itself.
            CheckMonsterEnter(MonsterUnit);
            _backCoverSet.Add(MonsterUnit);
            
            foreach (MonsterUnit item in monsters)
            {
                CheckMonsterEnter(item);
                _backCoverSet.Add(item);
            }

            // Runs only after the back set is complete, so a monster is dropped only if it is
            // missing from the whole new set.
            foreach (MonsterUnit item in _foreCoverSet)
            {
                CheckMonsterExit(item);
            }

            // After the swap the front set is the new coverage, and the old front set is cleared
            // for reuse as scratch space.
            FlipCoverSet();
        }

        private void CheckMonsterEnter(MonsterUnit monster)
        {
            if (!_foreCoverSet.Contains(monster))
                OnMonsterEnter(monster);
        }

        private void CheckMonsterExit(MonsterUnit monster)
        {
            if (!_backCoverSet.Contains(monster))
                OnMonsterExit(monster);
        }

        private void FlipCoverSet()
        {
            (_foreCoverSet, _backCoverSet) = (_backCoverSet, _foreCoverSet);
            _backCoverSet.Clear();
        }

        /// <summary>
        /// Both arguments default to 0, and each buff applied by OnMonsterEnter reads them fresh.
        /// </summary>
        protected virtual void GetBuffArguments(out int arg0, out int arg1)
        {
            arg0 = 0;
            arg1 = 0;
        }

        private void OnMonsterEnter(MonsterUnit monster)
        {
            GetBuffArguments(out int arg0, out int arg1);
            monster.AddGroupBuff(BuffType, _group, arg0: arg0, arg1: arg1);
            // The death handler drops the monster from the front set, so a later check does not
            // try to remove a buff from a dead monster.
            monster.OnDead += _onMonsterDead;
        }

        private void OnMonsterExit(MonsterUnit monster)
        {
            monster.OnDead -= _onMonsterDead;
            monster.RemoveGroupBuff(BuffType, _group);
        }

        private void OnMonsterDead(Unit unit)
        {
            if (unit is MonsterUnit monster)
            {
                monster.OnDead -= _onMonsterDead;
                _foreCoverSet.Remove(monster);
            }
        }

        /// <summary>
        /// Applies the halo right away rather than waiting for the next legion add or reorder.
        /// </summary>
        protected override void OnEnable()
        {
            OnTrigger();
        }

        /// <summary>
        /// Every covered monster loses the buff and the death handler. The front set is then
        /// emptied, so a later enable starts from nothing.
        /// </summary>
        protected override void OnDisable()
        {
            foreach (MonsterUnit unit in _foreCoverSet)
            {
                OnMonsterExit(unit);
            }
            _foreCoverSet.Clear();
        }
    }
    
    public class ImmobilityFeature : MonsterFeature
    {
        private readonly Action<Player.Sword> _onHit;
        private readonly List<AttractInfo> _attractList;

        protected override ITriggerRule TriggerRule => PresetTrigger.RoundTrigger;

        /// <summary>
        /// False once the number of held swords reaches value_1, or when OnlyOneSword is true.
        /// </summary>
        private bool CanImmobility => _attractList.Count < MaxAttract
                                      && !BattleSystem.Immortal.OnlyOneSword;

        /// <summary>
        /// One round is added to round_time_1. For example, round_time_1 = 2 gives 3, and the held
        /// sword counts down 3 → 2 → 1 → 0, so it is freed on the third round trigger.
        /// </summary>
        private int MaxRoundCount => Data.round_time_1 + 1;
        private int MaxAttract => Data.value_1;

        public ImmobilityFeature()
        {
            _onHit = OnHit;
            _attractList = new List<AttractInfo>();
        }

        private void OnHit(Player.Sword sword)
        {
            if (sword == null)
                return;

            // Copy swords are never held.
            if (sword.IsCopy)
                return;
            
            if (CanImmobility)
            {
                // Locks the sword to this monster's transform and records it with its round count.
                BattleSystem.Immortal.LockSword(sword, MonsterUnit.transform);
                _attractList.Add(new AttractInfo(sword, MaxRoundCount));
            }
        }

        protected override void OnEnable()
        {
            MonsterUnit.OnHit += _onHit;
        }

        /// <summary>
        /// Only stops catching new swords; swords already held stay locked until their rounds run
        /// out or OnRelease runs.
        /// </summary>
        protected override void OnDisable()
        {
            MonsterUnit.OnHit -= _onHit;
        }

        /// <summary>
        /// Frees every sword still held, whatever rounds it has left.
        /// </summary>
        protected override void OnRelease()
        {
            foreach (AttractInfo item in _attractList)
            {
                Player.Sword sword = item.Sword;
                BattleSystem.Immortal.UnlockSword(sword);
            }

            _attractList.Clear();
        }

        protected override void OnTrigger()
        {
            // Walks backward so RemoveAt(i) does not shift entries that have not been visited yet.
            for (int i = _attractList.Count - 1; i >= 0; i--)
            {
                AttractInfo item = _attractList[i];
                item.Round--;
                if (item.Round > 0)
                {
                    // The decremented item is stored back so the next round sees the lower count.
                    _attractList[i] = item;
                }
                else
                {
                    _attractList.RemoveAt(i);
                    BattleSystem.Immortal.UnlockSword(item.Sword);
                }
            }
        }
    }
}
