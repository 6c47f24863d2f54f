/*
 * Runs whole battles on the scene test base and reads the outcome back from counters kept in the
 * Lua table CSharpProxy.BattleProxy. Each test starts a battle, then either plays it out with
 * PlayToTheEnd or steps a host player by hand while polling that table through ProxyState.
 */
using System;
using ImmortalSword.Battle;
using ImmortalSword.Battle.Player;
using Xunit;

namespace ImmortalSword.Tests
{
    public class BattleFlowTests : BattleSceneTest
    {
        /// <summary>
        /// Runs a one-line Lua chunk that returns the named proxy field, and converts the first
        /// returned value to a long.
        /// </summary>
        private static long ProxyState(string field) => Convert.ToInt64(Lua.DoString("return CSharpProxy.BattleProxy." + field)[0]);

        [Fact]
        public void TheHostsPlayerClearsTheStage()
        {
            StartBattle();
            // Three units are spawned at the start and eight by the end, so the spawn counter
            // grows as the battle goes on.
            Assert.Equal(3, ProxyState("spawned"));
            Assert.Equal(1, ProxyState("playerRound"));
            Assert.Equal(1, PlayToTheEnd());
            Assert.Equal(0, BattleSystem.MonsterLegion.MonsterCount);
            Assert.True(ProxyState("round") >= 1);
            Assert.True(ProxyState("kills") >= 8);
            // Hits must outnumber kills, so some hits left their target alive.
            Assert.True(ProxyState("hits") > ProxyState("kills"));
            Assert.Equal(8, ProxyState("spawned"));
        }

        [Fact]
        public void TheLegionReachingTheTerminusLosesTheStage()
        {
            // Monsters no volley can kill: the legion walks down to the hero.
            Lua.DoString("SavedStage = require('Data.Stage').lines " +
                         "for _, line in ipairs(SavedStage) do for _, cell in ipairs(line) do cell[2] = cell[2] * 1000 end end");
            // The finally divides by 1000 again. require hands back the same cached module table,
            // so without this restore every later test would meet the scaled stage.
            try
            {
                StartBattle();
                Assert.Equal(0, PlayToTheEnd());
                Assert.True(BattleSystem.MonsterLegion.MonsterCount > 0);
                Assert.False(BattleSystem.Controller.enabled);
            }
            finally
            {
                Lua.DoString("for _, line in ipairs(SavedStage) do for _, cell in ipairs(line) do cell[2] = cell[2] // 1000 end end");
            }
        }

        [Fact]
        public void SwordsComeBackBeforeTheLegionMoves()
        {
            StartBattle();
            var immortal = BattleSystem.Immortal;
            var player = new Host.Player();
            // The player is stepped each frame for up to 5 seconds, until at least one sword is
            // out.
            Assert.True(RunUntil(() => { player.Play(); return TweenTests.GetField<System.Collections.IList>(immortal, "_outSwords").Count > 0; }, 5f));
            var round = ProxyState("round");
            Assert.True(RunUntil(() => ProxyState("round") > round, 30f));
            // After the round counter moves on, no sword may still be out or in flight.
            Assert.Empty(TweenTests.GetField<System.Collections.IList>(immortal, "_outSwords"));
            foreach (var sword in immortal.AllSwords) Assert.NotEqual(SwordState.EmitPhysic, sword.State);
        }
    }
}
