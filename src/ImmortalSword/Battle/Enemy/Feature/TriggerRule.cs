/*
 * Attaches a feature's action to an event and detaches it again. SpawnTrigger and DyingTrigger use
 * the monster's own events, while RoundTrigger and AdvanceTrigger use the shared MonsterLegion's
 * events. Uninstall only detaches the action if it is given the same delegate that Install was
 * given.
 */
namespace ImmortalSword.Battle.Enemy.Feature
{
    public static class PresetTrigger
    {
        /// <summary>
        /// These rules keep no state, so one instance serves every monster. SpawnTrigger has no
        /// preset here.
        /// </summary>
        public static readonly ITriggerRule DyingTrigger = new DyingTrigger();
        public static readonly ITriggerRule RoundTrigger = new RoundTrigger();
        public static readonly ITriggerRule AdvanceTrigger = new AdvanceTrigger();
    }
    
    public class SpawnTrigger : ITriggerRule
    {
        public void Install(MonsterUnit monster, System.Action action)
        {
            monster.OnSpawn += action;
        }

        public void Uninstall(MonsterUnit monster, System.Action action)
        {
            monster.OnSpawn -= action;
        }
    }

    public class DyingTrigger : ITriggerRule
    {
        public void Install(MonsterUnit monster, System.Action action)
        {
            monster.OnDying += action;
        }

        public void Uninstall(MonsterUnit monster, System.Action action)
        {
            monster.OnDying -= action;
        }
    }

    public class RoundTrigger : ITriggerRule
    {
        public void Install(MonsterUnit monster, System.Action action)
        {
            // This subscribes to the legion's event rather than the monster's, so every installed
            // action runs on each legion round.
            BattleSystem.MonsterLegion.OnRound += action;
        }

        public void Uninstall(MonsterUnit monster, System.Action action)
        {
            BattleSystem.MonsterLegion.OnRound -= action;
        }
    }

    public class AdvanceTrigger : ITriggerRule
    {
        public void Install(MonsterUnit monster, System.Action action)
        {
            // As with RoundTrigger, each installed action runs on every legion advance.
            BattleSystem.MonsterLegion.OnAdvance += action;
        }

        public void Uninstall(MonsterUnit monster, System.Action action)
        {
            BattleSystem.MonsterLegion.OnAdvance -= action;
        }
    }
}
