using System;
using System.Collections.Generic;
using System.Linq;
using ImmortalSword.Battle;
using ImmortalSword.Battle.Enemy;
using ImmortalSword.Battle.Enemy.Reorder;
using ImmortalSword.Battle.Player;
using UnityEngine;
using Xunit;

namespace ImmortalSword.Tests
{
    /// <summary>
    /// Monster features, props, buffs, runes and the sword's flight in the host's battle scene, on a stage of the test's
    /// own lines (Lua spawns them all at the start through LuaBattle.SpawnNewLine). Line 0 has five
    /// cells, the middle one straight above the hero; line 1 has six.
    /// </summary>
    public class BattleKindTests : BattleSceneTest, IDisposable
    {
        private static void StartStage(params string[] lines)
        {
            Lua.DoString("local s = require('Data.Stage') KindStage = { s.lines, s.first } s.lines = {" +
                         string.Join(",", lines) + "} s.first = #s.lines");
            StartBattle();
        }

        public new void Dispose()
        {
            Lua.DoString("if KindStage then local s = require('Data.Stage') s.lines, s.first = KindStage[1], KindStage[2] KindStage = nil end " +
                         "if KindProxy then for n, f in pairs(KindProxy) do CSharpProxy.BattleProxy[n] = f end KindProxy = nil end");
            base.Dispose();
        }

        /// <summary>Counts the calls C# makes to these Lua proxy callbacks (read with Calls).</summary>
        private static void Record(params string[] names)
        {
            Lua.DoString("KindProxy, KindCalls = {}, {} local p = CSharpProxy.BattleProxy " +
                         "for _, n in ipairs{'" + string.Join("','", names) + "'} do local f = p[n] KindProxy[n] = f " +
                         "p[n] = function(self, ...) KindCalls[n] = (KindCalls[n] or 0) + 1 return f(self, ...) end end");
        }

        private static long Calls(string name) => Convert.ToInt64(Lua.DoString($"return KindCalls['{name}'] or 0")[0]);

        private static void Battle(string call) => Lua.DoString("CS.ImmortalSword.LuaApi.LuaBattle." + call);

        private static List<Unit> Units()
        {
            var units = new List<Unit>();
            foreach (var unit in TweenTests.GetField<UnitBoard>(BattleSystem.MonsterLegion, "_board").AllUnits()) units.Add(unit);
            return units;
        }

        private static T At<T>(int ln, int col) where T : Unit => (T)Units().Single(u => u.Line == ln && u.Column == col);

        private static int[] Hps() => Units().OfType<MonsterUnit>().OrderBy(m => m.Line).ThenBy(m => m.Column).Select(m => m.Hp).ToArray();

        /// <summary>A sword's hit, as Sword reports it to the FightingRule.</summary>
        private static void Hit(Unit unit) => BattleSystem.FightingRule.HitUnit(BattleSystem.Immortal.AllSwords[0], unit.Collider);

        /// <summary>The monster round that follows a volley, played until the aim is ready again.</summary>
        private static void MonsterRound()
        {
            BattleSystem.Controller.Disable();
            BattleSystem.MonsterRoundStart();
            Assert.True(RunUntil(AimReady, 5f));
        }

        /// <summary>Casts a rune as Lua does and waits until the aim is back.</summary>
        private static void Cast(uint id)
        {
            Battle($"CastRune({id})");
            Assert.True(RunUntil(AimReady, 5f));
        }

        private static Vector2 Screen(Vector3 world) => Camera.main.WorldToScreenPoint(world);

        private static void Tap(Vector3 world)
        {
            InputStandIn.Touch(Screen(world));
            EngineLoop.Frame(FrameTime);
            InputStandIn.Release();
            EngineLoop.Frame(FrameTime);
        }

        [Fact]
        public void ARecoveryMonsterHealsItselfAtEachMonsterRound()
        {
            StartStage("{ {222,30},{101,20},{0,0},{0,0},{0,0},{0,0} }");
            foreach (var monster in Units().OfType<MonsterUnit>()) BattleSystem.FightingRule.HurtMonster(monster, 9);
            MonsterRound();
            Assert.Equal(new[] { 24, 11 }, Hps()); // ceil(10% of 30)
            MonsterRound();
            Assert.Equal(new[] { 27, 11 }, Hps());
        }

        [Fact]
        public void ASwordFlyingThroughAnAddPropAddsASwordAndTellsLua()
        {
            StartStage("{ {101,20},{0,0},{327,0},{0,0},{101,20},{0,0} }");
            Record("OnAddSword");
            var immortal = BattleSystem.Immortal;
            Assert.Equal(5, immortal.AllSwords.Count);
            Throw(0f); // straight up, through the prop
            Assert.True(RunUntil(() => Calls("OnAddSword") > 0, 5f));
            Assert.True(RunUntil(AimReady, 20f));
            Assert.Equal(1, Calls("OnAddSword"));
            Assert.Equal(6, immortal.AllSwords.Count);
            Assert.DoesNotContain(Units(), u => u is PropUnit);
        }

        /// <summary>Throws the volley angle degrees from straight up (positive left) and runs until the first sword flies under physics.</summary>
        private static Sword Throw(float angle)
        {
            Hold(angle, 30);
            InputStandIn.Release();
            var sword = BattleSystem.Immortal.AllSwords[0];
            Assert.True(RunUntil(() => sword.State == SwordState.EmitPhysic, 3f));
            return sword;
        }

        [Fact]
        public void ASwordReachingAMonsterOffItsCentreHitsItAndReflects()
        {
            StartStage("{ {0,0},{0,0},{101,100},{0,0},{0,0},{0,0} }");
            var sword = Throw(3f); // its tween ends 0.7 left of the monster's centre
            for (var i = 0; i < 3; i++) EngineLoop.Frame(FrameTime);
            Assert.Equal(new[] { 100 - sword.Damage }, Hps());
            Assert.True(Vector2.Dot(sword.Direction, At<MonsterUnit>(0, 2).Position - sword.Position) < 0f); // away from it
        }

        [Fact]
        public void ASwordHitsEachPropOnItsWayOutOnce()
        {
            StartStage("{ {101,50},{0,0},{310,0},{0,0},{101,50},{0,0} }");
            var sword = Throw(-3f); // through the line-hit prop to the top wall
            Assert.Equal(new[] { 50 - sword.Damage, 50 - sword.Damage }, Hps());
        }

        [Fact]
        public void ADevourerTakesNoMoreSmallerNeighboursThanItsLimitEveryThirdRound()
        {
            // 217 is big and devours value_1 = 1 smaller neighbour every 3 rounds.
            StartStage("{ {101,20},{217,30},{0,0},{101,20},{0,0},{0,0} }");
            MonsterRound();
            MonsterRound();
            Assert.Equal(3, Units().Count);
            MonsterRound();
            EngineLoop.Run(1f, FrameTime);
            Assert.Equal(new uint[] { 101, 217 }, Units().Select(u => u.CommonId).OrderBy(id => id));
        }

        [Fact]
        public void AFirePropBurnsItsNeighboursForItsRoundsThenTheBurnGoes()
        {
            StartStage("{ {0,0},{101,50},{333,0},{101,50},{0,0},{0,0} }");
            Hit(At<PropUnit>(0, 2));
            Assert.Equal(new[] { 50, 50 }, Hps());
            MonsterRound();
            Assert.Equal(new[] { 45, 45 }, Hps()); // 10% of max hp a round, for 2 rounds
            MonsterRound();
            MonsterRound();
            Assert.Equal(new[] { 40, 40 }, Hps());
        }

        [Fact]
        public void TheSwordSkillRuneCastsThroughLuaWithoutTheAimAndGivesItBack()
        {
            StartStage("{ {101,50},{0,0},{101,50},{0,0},{101,50},{0,0} }");
            // SwordFactory gives the skill (2002, one random monster, 150%) to the sword of id 2, slot 0 (damage 15).
            Battle("CastRune(2002)");
            Assert.False(AimReady());
            Assert.True(RunUntil(AimReady, 5f));
            Assert.Equal(new[] { 28, 50, 50 }, Hps().OrderBy(h => h));
        }

        [Fact]
        public void ASealedOrFrozenFeatureRestsUntilItsBuffGoes()
        {
            // 219 is an elite that divides into two 101s when it dies; 222 heals itself each round.
            StartStage("{ {0,0},{219,40},{0,0},{222,30},{0,0},{0,0} }");
            Battle("AddRune(2005, 1, 2029, 1, 0, 0)");
            Cast(2005); // Freeze: every monster, 2 rounds
            Cast(2029); // Seal: the elites, 2 rounds
            var recovery = At<MonsterUnit>(0, 3);
            BattleSystem.FightingRule.HurtMonster(recovery, 9);
            MonsterRound();
            MonsterRound();
            Assert.Equal(21, recovery.Hp);
            BattleSystem.FightingRule.HurtMonster(At<MonsterUnit>(0, 1), 40);
            EngineLoop.Run(1f, FrameTime);
            Assert.Equal(new uint[] { 222 }, Units().Select(u => u.CommonId));
            MonsterRound(); // the buffs go before the features act
            Assert.Equal(24, recovery.Hp);
        }

        [Fact]
        public void ADelayedPropStaysForEveryHitUntilTheNextMonsterRound()
        {
            StartStage("{ {101,50},{310,0},{101,50},{332,0},{101,50},{0,0} }");
            var lineHit = At<PropUnit>(0, 1);
            Hit(lineHit);
            Hit(lineHit);
            Assert.Equal(new[] { 20, 20, 20 }, Hps()); // twice the sword's 15 on the whole line
            Assert.Contains(lineHit, Units());
            Hit(At<PropUnit>(0, 3)); // a tornado acts and goes at once
            Assert.Equal(new[] { lineHit }, Units().OfType<PropUnit>());
            BattleSystem.Controller.Disable();
            BattleSystem.MonsterRoundStart();
            Assert.DoesNotContain(Units(), u => u is PropUnit);
        }

        [Fact]
        public void ARuneCastsOnlyWhileItHasUsesLeft()
        {
            StartStage("{ {101,50},{0,0},{0,0},{0,0},{101,50},{0,0} }");
            Battle("AddRune(2001, 1, 0, 0, 0, 0)");
            Battle("SetRuneUsableTimes(2001, 2)");
            Cast(2001);
            Cast(2001);
            Assert.Equal(new[] { 10, 10 }, Hps()); // 20 to all, twice
            Record("DisplayRune");
            Battle("CastRune(2001)");
            Assert.True(AimReady());
            EngineLoop.Run(1f, FrameTime);
            Assert.Equal(new[] { 10, 10 }, Hps());
            Assert.Equal(0, Calls("DisplayRune"));
        }

        [Fact]
        public void AManualTargetRuneWaitsForATapOnAMonsterAndHitsOnlyIt()
        {
            StartStage("{ {101,50},{0,0},{310,0},{102,50},{0,0},{0,0} }");
            Battle("AddRune(2003, 1, 0, 0, 0, 0)"); // FatalHit on the monster the player picks
            Battle("CastRune(2003)");
            var monsters = Units().OfType<MonsterUnit>().ToList();
            Assert.All(monsters, m => Assert.True(m.Selectable));
            Assert.False(At<PropUnit>(0, 2).Selectable);
            Tap(At<PropUnit>(0, 2).Position);
            Tap(new Vector3(0f, -3f, 0f));
            EngineLoop.Run(1f, FrameTime);
            Assert.False(AimReady());
            Assert.Equal(new[] { 50, 50 }, Hps());
            Tap(monsters[1].Position);
            Assert.True(RunUntil(AimReady, 5f));
            Assert.Equal(new[] { true, false }, monsters.Select(m => m.Alive));
            Assert.All(monsters, m => Assert.False(m.Selectable));
        }

        [Fact]
        public void RandomMoveShufflesTheSmallUnitsOverTheEnemyFieldAndLosesNone()
        {
            StartStage("{ {0,0},{101,10},{101,11},{0,0},{310,0},{0,0} }", "{ {102,40},{0,0},{0,0},{101,12},{101,13},{0,0} }");
            var before = Units();
            var big = At<MonsterUnit>(1, 0);
            var board = TweenTests.GetField<UnitBoard>(BattleSystem.MonsterLegion, "_board");
            BattleSystem.MonsterLegion.Reorder(new RandomMove());
            var after = Units();
            Assert.True(after.Count == before.Count && after.ToHashSet().SetEquals(before));
            Assert.Equal((1, 0), (big.Line, big.Column));
            Assert.All(after, u =>
            {
                Assert.Same(u, board.Get(u.Line, u.Column));
                Assert.InRange(u.Line, board.LastLine - board.MaxLines + 1, board.LastLine);
            });
        }
    }
}
