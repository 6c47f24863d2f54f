/*
 * Settles sword hits and direct damage against units of the monster legion. For a sword hit, the
 * unit's BeHit result selects normal, blocked or precise damage with a matching sound. The hit is
 * then reported to BattleSystem, and a monster that was hit may pass chain damage to its nearest
 * neighbor. Direct damage from HurtMonster and chain hits uses BeHit(null) to choose between
 * normal and blocked. The shield-ignoring and chain-ratio settings change these outcomes until
 * they are set again.
 */
using UnityEngine;
using ImmortalSword.Battle.Player;
using ImmortalSword.Battle.Enemy;
using ImmortalSword.Battle.Damage;

namespace ImmortalSword.Battle
{
    public class FightingRule
    {
        private readonly MonsterLegion _legion;

        public FightingRule(MonsterLegion legion)
        {
            _legion = legion;
            _ignoreShield = false;
            // A ratio of -1, or any value up to zero, turns chain hits off.
            _chainHitRatio = -1;
        }

        // mask of Sword.BattleType
        private const int MonsterType = 1;
        /// <summary>
        /// Sent to BattleSystem.OnUnitHit: monster hits send 1, and hits on any other unit send
        /// this value.
        /// </summary>
        private const int PropType = 2;

        private bool _ignoreShield;

        public void SetIgnoreShield(bool value)
        {
            _ignoreShield = value;
        }

        private float _chainHitRatio;

        public void SetChainHitRatio(float value)
        {
            _chainHitRatio = value;
        }
        
        public void HitUnit(Sword sword, Collider2D collider2d)
        {
            HitUnit(sword, _legion.GetUnit(collider2d));
        }

        private static void NormalHit(Sword sword, Unit unit)
        {
            unit.OnHurt(sword.Damage);
            Game.AudioPlayer.PlaySwordHit();
        }

        private void BlockHit(Sword sword, Unit unit)
        {
            if (_ignoreShield)
                NormalHit(sword, unit);
            else
                Game.AudioPlayer.PlaySwordDefenseHit();
        }

        private static void PreciseHit(Sword sword, Unit unit, HitResult result)
        {
            int damage = sword.Damage;
            // A Critical result doubles the damage, e.g. 7 becomes 14; other precise results keep
            // it. Only precise hits show a damage number on this path.
            if (result == HitResult.Critical)
                damage *= 2;
            unit.OnHurt(damage);
            Game.AudioPlayer.PlaySwordWeaknessHit();
            BattleSystem.DamageFactory.Display(NumberType.Hurt, damage, unit.Position);
        }

        private void HitUnit(Sword sword, Unit unit)
        {
            // Uses Unity's null check, so missing, destroyed and dead units are all ignored.
            if (!unit || !unit.Alive)
                return;

            HitResult result = unit.BeHit(sword);
            // Nothing returns here with no sound or report; Miss deals no damage but still reaches
            // the hit report below.
            if (result == HitResult.Normal)
            {
                NormalHit(sword, unit);
            }
            else if (result == HitResult.Nothing)
            {
                return;
            }
            else if (result == HitResult.Blocked)
            {
                BlockHit(sword, unit);
            }
            else if (result != HitResult.Miss)
            {
                PreciseHit(sword, unit, result);
            }

            // Anything that is not a MonsterUnit is reported as a prop hit.
            if (unit is MonsterUnit)
                OnHitMonster(sword, unit);
            else
                BattleSystem.OnUnitHit(PropType);
        }

        private void OnHitMonster(Sword sword, Unit monster)
        {
            if (_chainHitRatio > 0) 
                ChainHit(sword, monster);
            
            BattleSystem.OnUnitHit(MonsterType);
            // Checked after the chain damage. A monster killed by this hit gets the death effect
            // and sound, and the legion's current count goes to OnMonsterDead.
            if (!monster.Alive)
            {
                // 命中击杀
                Game.EffectPlayer.PlayHitDead(monster.Position);
                Game.AudioPlayer.PlayDeath();
                BattleSystem.OnMonsterDead(monster, _legion.MonsterCount, true);
            }
        }

        private void ChainHit(Sword sword, Unit monster)
        {
            Vector3 swordPos = sword.Position;
            MonsterUnit neighbor = _legion.GetNearestNeighborMonster(swordPos, monster);
            // With no neighbor there is no chain damage, effect or sound.
            if (neighbor == null)
                return;

            // Chain damage is rounded up, e.g. damage 5 at ratio 0.3 gives ceil(1.5) = 2.
            int damage = Mathf.CeilToInt(sword.Damage * _chainHitRatio);
            HurtMonsterInternal(neighbor, damage);
            Game.EffectPlayer.PlayChainHit(swordPos, neighbor.Position);
            Game.AudioPlayer.PlayChainHit();
        }

        public void HurtMonster(MonsterUnit monster, int damage)
        {
            if (!monster || !monster.Alive)
                return;

            HurtMonsterInternal(monster, damage);
        }

        private static void NormalHurt(Unit monster, int damage)
        {
            monster.OnHurt(damage);
            BattleSystem.DamageFactory.Display(NumberType.Hurt, damage, monster.Position);
        }
        
        private void BlockHurt(Unit monster, int damage)
        {
            if (_ignoreShield)
                NormalHurt(monster, damage);
        }
        
        private void HurtMonsterInternal(Unit monster, int damage)
        {
            // BeHit(null) asks how damage without a sword lands. Any result other than Normal is
            // treated as blocked and deals nothing unless shields are ignored.
            if (monster.BeHit(null) == HitResult.Normal)
                NormalHurt(monster, damage);
            else
                BlockHurt(monster, damage);

            // 伤害导致的死亡
            if (!monster.Alive)
                BattleSystem.OnMonsterDead(monster, _legion.MonsterCount, true);
        }

        /// <summary>
        /// 特殊机制，强制自杀
        /// </summary>
        public void Suicide(MonsterUnit monster)
        {
            // Drains HP to zero by adding its negative; the death is reported as not a player
            // kill.
            monster.AddHp(-monster.Hp);
            BattleSystem.OnMonsterDead(monster, _legion.MonsterCount, false);
        }

        /// <summary>
        /// 被指定的怪物恢复血量
        /// </summary>
        public void Cure(MonsterUnit monster, int recover)
        {
            monster.AddHp(recover);
            // Shows the healed amount as a treat number at the monster.
            BattleSystem.DamageFactory.Display(NumberType.Treat, recover, monster.Position);
        }
    }
}
