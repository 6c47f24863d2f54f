/*
 * Checks the rules under the battle one piece at a time, without a full battle scene. Rig builds
 * inactive GameObjects and writes their private fields through TweenTests reflection helpers
 * before anything wakes. The rest cover buff add rules, buff lists on monsters and swords, border
 * hit results, the staggered unit board, time-scale control and a layer-filtered trigger.
 * BuffListTests swaps a static factory cluster in and out around each test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ImmortalSword.Battle;
using ImmortalSword.Battle.Buff;
using ImmortalSword.Battle.Config;
using ImmortalSword.Battle.Enemy;
using ImmortalSword.Battle.Enemy.Reorder;
using ImmortalSword.Battle.Player;
using ImmortalSword.XLua.Data;
using SelmeTix.Unity;
using UnityEngine;
using Xunit;
using static ImmortalSword.Battle.Buff.BuffType;

// Rules the battle rests on, tested without the battle scene.
namespace ImmortalSword.Tests.BattleRuleTests;

internal static class Rig
{
    // Never woken: its fields are set by hand.
    public static T Sleeping<T>() where T : Component
    {
        // The GameObject is switched off before AddComponent, so Awake waits until the caller
        // activates it.
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        return go.AddComponent<T>();
    }

    public static T NewUnit<T>(int size, int hp = 0) where T : Unit
    {
        var unit = Sleeping<T>();
        // Info is replaced as a whole. _hp is written only for a positive hp, so props built with
        // the default keep their own.
        TweenTests.Set(unit, "Info", new UnitData { size = size, type = unit is PropUnit ? 3 : 0 });
        if (hp > 0) TweenTests.Set(unit, "_hp", hp);
        return unit;
    }

    // The view node is kept apart, as MonsterUnit parents it.
    public static Border NewBorder(Vector3 pos)
    {
        // The collider's object stays inactive until viewNode, the three sprites and the hole are
        // set, so Border wakes with all of them in place.
        var go = Sleeping<CircleCollider2D>().gameObject;
        go.transform.position = pos;
        var border = go.AddComponent<Border>();
        var view = new GameObject("View").transform;
        view.position = pos;
        TweenTests.Set(border, "viewNode", view);
        foreach (var name in new[] { "sprNormal", "sprWeak", "sprShield" })
        {
            var sprite = new GameObject(name).AddComponent<SpriteRenderer>();
            sprite.transform.SetParent(view, false);
            TweenTests.Set(border, name, sprite);
        }
        TweenTests.Set(border, "hole", new Vector2(-60f, -30f));
        go.SetActive(true);
        return border;
    }

    // A hit from the given degrees clockwise of world up.
    public static HitResult Hit(Border border, float clockwise)
    {
        // Example: 90 degrees gives sin 1 and cos 0, a point one unit to the right of the centre.
        // 0 gives a point one unit straight above it.
        var rad = clockwise * Mathf.Deg2Rad;
        return border.BeHit(border.transform.position + new Vector3(Mathf.Sin(rad), Mathf.Cos(rad), 0f));
    }

    public static bool Shown(Border border, string sprite) => TweenTests.GetField<SpriteRenderer>(border, sprite).gameObject.activeSelf;

    // As BattleArgs wakes it on the 1080x1920 screen: cells of 1 x 1.5, 7 columns, 5 + 2 lines.
    public static SceneConfig Scene()
    {
        // The fields are set before the object is activated, so BattleArgs wakes with this scene.
        // A width of 7 over 7 columns is what gives the board its cell width of 1.
        var args = Sleeping<BattleArgs>();
        var scene = new SceneConfig();
        foreach (var (field, value) in new (string, object)[] { ("width", 7f), ("maxVerticalMargin", 2f), ("minCellHeight", 1.5f), ("matrixColumns", 7), ("enemyLines", 5), ("playerLines", 2) })
            TweenTests.Set(scene, field, value);
        args.scene = scene;
        args.gameObject.SetActive(true);
        return scene;
    }

    public static UnitBoard Board(SceneConfig scene = null)
    {
        // Reset must run before the board is used.
        var board = new UnitBoard(scene ?? Scene());
        board.Reset();
        return board;
    }

    /// <summary>
    /// Half the screen height, less the margin, less five lines of 1.5, is the lowest edge the
    /// enemy field reaches.
    /// </summary>
    public static float FieldBottom(SceneConfig s) => s.Size.y / 2 - s.VerticalMargin - s.EnemyLines * s.CellSize.y;

    /// <summary>
    /// This is the centre of the highest enemy row: FieldBottom plus 4.5 cells of 1.5, which is
    /// FieldBottom + 6.75.
    /// </summary>
    public static float TopRow(SceneConfig s) => FieldBottom(s) + (s.EnemyLines - 0.5f) * s.CellSize.y;
}

public class AddRuleTests
{
    /// <summary>
    /// The loops cover every ordered pair from Alpha to Cyclone, so the enum must run without gaps
    /// between them. Only five pairs break the default. Example: Burn onto an existing Alpha
    /// expects Remove, but Alpha onto Burn expects Reject. Alpha onto Alpha is Accept, so Alpha
    /// stacks where the other types replace.
    /// </summary>
    [Fact]
    public void SameTypeReplacesOtherTypesCoexistExceptTheAlphaBurnShieldPairs()
    {
        var special = new Dictionary<(BuffType, BuffType), AddResult>
        {
            { (Alpha, Alpha), AddResult.Accept },
            { (Alpha, Burn), AddResult.Reject },
            { (Burn, Alpha), AddResult.Remove },
            { (Burn, Shield), AddResult.Reject },
            { (Shield, Burn), AddResult.Remove },
        };
        var rule = new AddRule();
        for (var incoming = Alpha; incoming <= Cyclone; incoming++)
        for (var existing = Alpha; existing <= Cyclone; existing++)
        {
            if (!special.TryGetValue((incoming, existing), out var expected))
                expected = incoming == existing ? AddResult.Remove : AddResult.Accept;
            Assert.True(expected == rule.Check(incoming, existing), $"{incoming} onto {existing}");
        }
    }
}

// Burn, Shield, Freeze, Seal: for the scene tests. They bind rune ids to the Game at first use.
public class BuffListTests : SceneTest, IDisposable
{
    /// <summary>
    /// This static holds the factories that BuffList reaches. The constructor puts in a fresh
    /// FactoryCluster, and Dispose puts the saved one back so that other tests see it unchanged.
    /// </summary>
    private static readonly FieldInfo Cluster = typeof(BattleSystem).GetField("_factoryCluster", BindingFlags.NonPublic | BindingFlags.Static);
    private readonly object _saved;

    public BuffListTests()
    {
        _saved = Cluster.GetValue(null); // BuffList takes its buffs from BattleSystem.BuffFactory
        Cluster.SetValue(null, new GameObject("Factories").AddComponent<FactoryCluster>());
    }

    public new void Dispose()
    {
        Cluster.SetValue(null, _saved);
        base.Dispose();
    }

    /// <summary>
    /// Builds a size-1 monster with 10 hp, wires it to a fresh border at the origin, and wraps it
    /// in a BuffList.
    /// </summary>
    private static BuffList Monster(out Border border)
    {
        border = Rig.NewBorder(Vector3.zero);
        var monster = Rig.NewUnit<MonsterUnit>(1, 10);
        TweenTests.Set(monster, "_border", border);
        return new BuffList(monster);
    }

    /// <summary>
    /// The border sits at the origin, so this is a hit from straight above. A block there is how
    /// the tests tell that Iron is on.
    /// </summary>
    private static bool Ironclad(Border border) => border.BeHit(Vector3.up) == HitResult.Blocked;

    [Fact]
    public void AlphaStacksAndTheMonsterStaysTranslucentUntilItsLastGroupGoes()
    {
        var buffs = Monster(out var border);
        // As the tests use Add, the second argument is the group and the third the rounds. -1
        // rounds keeps the buff until it is removed.
        buffs.Add(Alpha, 1, -1, 0, 0);
        buffs.Add(Alpha, 2, -1, 0, 0);
        var sprite = TweenTests.GetField<SpriteRenderer>(border, "sprNormal");
        // With Alpha on, the collider becomes a trigger and the normal sprite is half transparent.
        Assert.True(border.Collider.isTrigger && sprite.color.a == 0.5f);
        buffs.Remove(Alpha, 2); // the newer one: the older stays on its own
        Assert.True(border.Collider.isTrigger);
        buffs.Remove(Alpha, 1);
        Assert.False(border.Collider.isTrigger || sprite.color.a < 1f);
        buffs.Add(Alpha, 1, -1, 0, 0);
        buffs.Add(Alpha, 2, -1, 0, 0);
        // Remove without a group drops every Alpha at once.
        buffs.Remove(Alpha);
        Assert.False(border.Collider.isTrigger);
    }

    [Fact]
    public void ANewBuffReplacesOneOfItsOwnType()
    {
        var buffs = Monster(out var border);
        buffs.Add(Iron, 1, -1, 0, 0);
        buffs.Add(Iron, 2, -1, 0, 0);
        Assert.True(Ironclad(border));
        // Group 1 went with the replacement, so removing it leaves the new Iron on.
        buffs.Remove(Iron, 1);
        Assert.True(Ironclad(border));
        buffs.Remove(Iron, 2);
        Assert.False(Ironclad(border));
    }

    [Fact]
    public void ABuffActsForItsRoundsAndGoesOnTheNextTickWhileAPermanentOneStays()
    {
        var buffs = Monster(out var border);
        // With 2 rounds, Iron survives two Triggers and is gone on the third. The permanent Alpha
        // survives five more.
        buffs.Add(Iron, 0, 2, 0, 0);
        buffs.Add(Alpha, 0, -1, 0, 0);
        buffs.Trigger();
        buffs.Trigger();
        Assert.True(Ironclad(border));
        buffs.Trigger();
        Assert.False(Ironclad(border));
        for (var i = 0; i < 5; i++) buffs.Trigger();
        Assert.True(border.Collider.isTrigger);
    }

    [Fact]
    public void DifferentTypesCoexistAndClearUndoesThemAll()
    {
        var buffs = Monster(out var border);
        buffs.Add(Alpha, 0, -1, 0, 0);
        buffs.Add(Iron, 0, -1, 0, 0);
        buffs.Add(Cyclone, 0, -1, 0, 0);
        Assert.True(border.Collider.isTrigger && Ironclad(border));
        // Cyclone turns the view node over time. After Clear the node must hold still.
        var up = border.ViewNode.up;
        EngineLoop.Run(0.5f, 0.1f);
        Assert.NotEqual(up, border.ViewNode.up);
        buffs.Clear();
        up = border.ViewNode.up;
        EngineLoop.Run(0.5f, 0.1f);
        Assert.False(border.Collider.isTrigger || Ironclad(border));
        Assert.Equal(up, border.ViewNode.up);
    }

    [Fact]
    public void ReinforceRaisesSwordDamageAndAnInheritedCopyKeepsItsRatioAndRoundsLeft()
    {
        Sword sword = Rig.Sleeping<Sword>(), copy = Rig.Sleeping<Sword>();
        // Example: 50 on a damage of 15 gives 15 × 1.5 = 22.5, which the code shows as 22.
        sword.InitDamage(15);
        copy.InitDamage(15);
        BuffList buffs = new BuffList(sword), copied = new BuffList(copy);
        buffs.Add(Reinforce, 0, 2, 50, -1);
        Assert.Equal(22, sword.Damage);
        buffs.Trigger();
        // The copy inherits after one Trigger, so it keeps one round left. It ends on the same
        // Trigger as the source, and both drop back to 15 together.
        copied.Inherit(buffs);
        Assert.Equal(22, copy.Damage);
        copied.Trigger();
        buffs.Trigger();
        Assert.Equal((22, 22), (copy.Damage, sword.Damage));
        copied.Trigger();
        buffs.Trigger();
        Assert.Equal((15, 15), (copy.Damage, sword.Damage));
    }
}

// The hole is 30 to 60 degrees clockwise of the view's up.
public class BorderTests : SceneTest
{
    /// <summary>
    /// 45 degrees lies in the hole. The other angles cover the sides and the back. At keeps the
    /// border off the origin, so the hit points are taken relative to its centre.
    /// </summary>
    private static readonly float[] Around = { 0f, 45f, 90f, 180f, -45f };
    private static readonly Vector3 At = new Vector3(2f, 3f, 0f);

    [Fact]
    public void NormalTakesAndShieldBlocksAHitFromAnySide()
    {
        var border = Rig.NewBorder(At);
        Assert.All(Around, a => Assert.Equal(HitResult.Normal, Rig.Hit(border, a)));
        // A hit with no point is checked as well.
        Assert.Equal(HitResult.Normal, border.BeHit());
        border.SetType(BorderType.Shield);
        Assert.All(Around, a => Assert.Equal(HitResult.Blocked, Rig.Hit(border, a)));
        Assert.Equal(HitResult.Blocked, border.BeHit());
        Assert.True(Rig.Shown(border, "sprShield"));
    }

    [Fact]
    public void BrokenShieldLetsOnlyTheHoleThrough()
    {
        var border = Rig.NewBorder(At);
        border.SetType(BorderType.BrokenShield);
        // 45 degrees falls inside the hole, so the hit is Precise. -45 and 180 are stopped by the
        // remaining shield.
        Assert.Equal(HitResult.Precise, Rig.Hit(border, 45f));
        Assert.Equal(HitResult.Blocked, Rig.Hit(border, -45f));
        Assert.Equal(HitResult.Blocked, Rig.Hit(border, 180f));
        // Without a point the hole cannot be told, and the hit counts as normal.
        Assert.Equal(HitResult.Normal, border.BeHit());
        Assert.False(Rig.Shown(border, "sprNormal"));
        Assert.True(Rig.Shown(border, "sprWeak") && Rig.Shown(border, "sprShield"));
    }

    [Fact]
    public void WeakSpotIsCriticalThroughTheHoleAndNormalElsewhere()
    {
        var border = Rig.NewBorder(At);
        border.SetType(BorderType.WeakSpot);
        Assert.Equal(HitResult.Critical, Rig.Hit(border, 45f));
        Assert.Equal(HitResult.Normal, Rig.Hit(border, -45f));
        Assert.Equal(HitResult.Normal, border.BeHit());
        Assert.True(Rig.Shown(border, "sprNormal") && Rig.Shown(border, "sprWeak"));
        Assert.False(Rig.Shown(border, "sprShield"));
    }

    [Fact]
    public void TheHoleTurnsWithTheSpinningBorderUntilItStops()
    {
        var border = Rig.NewBorder(At);
        border.SetType(BorderType.BrokenShield);
        border.Rotate();
        EngineLoop.Run(1f, 0.1f);
        // 90 degrees a second, counter-clockwise: the hole moved from 45 to -45.
        Assert.Equal(HitResult.Precise, Rig.Hit(border, -45f));
        Assert.Equal(HitResult.Blocked, Rig.Hit(border, 45f));
        // Once stopped, the hole stays where the spin left it.
        border.StopRotate();
        EngineLoop.Run(1f, 0.1f);
        Assert.Equal(HitResult.Precise, Rig.Hit(border, -45f));
    }

    [Fact]
    public void ASecondRotateStillSpinsOnceAndStopRotateStopsIt()
    {
        // As a Rotate-feature monster next to a Cyclone monster gets it.
        var border = Rig.NewBorder(At);
        // Rotate does not count nesting: one StopRotate after two Rotates stops the spin, and the
        // hole is still at 45.
        border.SetType(BorderType.BrokenShield);
        border.Rotate();
        border.Rotate();
        border.StopRotate();
        EngineLoop.Run(1f, 0.1f);
        Assert.Equal(HitResult.Precise, Rig.Hit(border, 45f));
    }
}

public class UnitBoardTests : SceneTest
{
    [Fact]
    public void CellsAreStaggeredAndEachHasItsSixNeighboursAround()
    {
        // A cell width of 1 comes from the scene width of 7 over 7 columns.
        var board = Rig.Board();
        Assert.Equal(1f, board.CellWidth, 3);
        Assert.Equal(1.5f, board.CellHeight, 3);
        Assert.Equal(8, board.MatrixLine); // 7 lines, rounded up to even
        // Odd lines: 7 cells centred. Even lines: 6 cells, set in by half a cell.
        // A size-2 unit sits between its two cells.
        var xs = new[] { board.CellCenter(1, 0, 1), board.CellCenter(1, 6, 1), board.CellCenter(2, 0, 1), board.CellCenter(2, 5, 1), board.CellCenter(2, 1, 2) };
        Assert.Equal(new[] { -3f, 3f, -2.5f, 2.5f, -1f }, xs.Select(c => (float)Math.Round(c.x, 3)));
        // Column 6 exists only on 7-cell lines. On a 6-cell line it reports not empty.
        Assert.True(board.IsCellEmpty(1, 6) && !board.IsCellEmpty(2, 6));
        for (var ln = 0; ln < 4; ln++)
        for (var col = 0; col < board.MaxColumn(ln); col++)
            board.Add(Rig.NewUnit<MonsterUnit>(1, 1), ln, col);
        // Each neighbour sits one cell to the side on its own line, or half a cell across and one
        // line of 1.5 up or down. Both a 7-cell and a 6-cell line are checked.
        var expected = new[] { "-1,0", "1,0", "-0.5,-1.5", "0.5,-1.5", "-0.5,1.5", "0.5,1.5" };
        foreach (var ln in new[] { 1, 2 })
        {
            var found = new List<MonsterUnit>();
            board.GetCircleMonsters(ln, 2, found);
            var center = board.CellCenter(ln, 2, 1);
            var offsets = found.Select(m => board.UnitAnchor(m) - center).Select(d => $"{Math.Round(d.x, 2)},{Math.Round(d.y, 2)}");
            Assert.Equal(expected.OrderBy(s => s), offsets.OrderBy(s => s));
        }
    }

    [Fact]
    public void NewLineOpensAboveTheLastLineAndBrokenLineFollowsTheTail()
    {
        var board = Rig.Board();
        Assert.Equal(0, board.NewLine);
        var b = Rig.NewUnit<MonsterUnit>(1, 5);
        var prop = Rig.NewUnit<PropUnit>(1);
        board.Add(Rig.NewUnit<MonsterUnit>(1, 5), 0, 0);
        board.Add(b, 1, 3);
        board.Add(prop, 2, 1);
        Assert.Equal(3, board.NewLine);
        Assert.Equal(3, board.BrokenLine);
        board.Remove(prop);
        Assert.Equal(2, board.BrokenLine);
        board.Remove(b);
        Assert.Equal(1, board.BrokenLine);
        Assert.Equal(3, board.NewLine);
        board.Add(b, board.BrokenLine, 2);
        Assert.Equal(2, board.BrokenLine);
    }

    [Fact]
    public void AdvanceBringsTheNewestLineInAndTheTerminusIsTheBottomOfTheEnemyField()
    {
        var scene = Rig.Scene();
        var board = Rig.Board(scene);
        board.Add(Rig.NewUnit<PropUnit>(1), 0, 0);
        board.Add(Rig.NewUnit<MonsterUnit>(1, 5), 1, 0);
        var bottom = Rig.FieldBottom(scene);
        var topRow = Rig.TopRow(scene);
        for (var i = 0; i < 7; i++)
        {
            board.Advance();
            Assert.Equal(topRow, board.LineCenter(board.LastLine).y, 3);
            Assert.Equal(board.LineCenter(1).y < bottom, board.MonsterReachTerminus);
            Assert.Equal(board.LineCenter(0).y < bottom, board.PropReachTerminus);
        }
        Assert.True(board.MonsterReachTerminus);
    }

    [Fact]
    public void RetreatPushesBackNoFurtherThanTheFirstRowAndAdvanceWinsItBackWithoutANewLine()
    {
        var scene = Rig.Scene();
        var board = Rig.Board(scene);
        board.Add(Rig.NewUnit<MonsterUnit>(1, 5), 0, 0);
        for (var i = 0; i < 6; i++) board.Advance();
        Assert.True(board.MonsterReachTerminus);
        // Retreat(2) lifts the board by two cell heights. The next Advance lowers it by one height
        // without opening a line.
        float h = board.CellHeight, y = board.Position.y;
        var newLine = board.NewLine;
        board.Retreat(2);
        Assert.Equal(y + 2 * h, board.Position.y, 3);
        Assert.False(board.MonsterReachTerminus);
        board.Advance();
        Assert.Equal(y + h, board.Position.y, 3);
        Assert.Equal(newLine, board.NewLine);
        board.Retreat(99);
        Assert.Equal(Rig.TopRow(scene), board.LineCenter(0).y, 3);
    }

    [Fact]
    public void RetreatNeverMovesTheLegionForward()
    {
        var board = Rig.Board();
        var monster = Rig.NewUnit<MonsterUnit>(1, 5);
        board.Add(monster, 0, 0);
        board.Advance();
        board.Advance();
        board.Remove(monster); // the field is cleared, more lines are still to come
        // The only monster is gone, yet a retreat still must not lower the board. A tolerance of
        // 1e-4 allows for float error.
        var y = board.Position.y;
        board.Retreat(1);
        Assert.True(board.Position.y >= y - 1e-4f, $"moved from {y} to {board.Position.y}");
    }

    [Fact]
    public void ReviveReorderKeepsEveryUnitAndPutsTheStrongestAtTheBack()
    {
        var board = Rig.Board();
        var units = new List<Unit>();
        void Put(Unit unit, int ln, int col) { board.Add(unit, ln, col); units.Add(unit); }
        // hp += 10 from 10 gives the eight size-1 monsters 20 to 90. A size-2 monster with 500 and
        // a prop are added on top.
        var hp = 10;
        foreach (var (ln, col) in new[] { (0, 0), (0, 2), (1, 1), (1, 5), (2, 3), (2, 5), (3, 0), (3, 6) })
            Put(Rig.NewUnit<MonsterUnit>(1, hp += 10), ln, col);
        Put(Rig.NewUnit<MonsterUnit>(2, 500), 2, 1);
        Put(Rig.NewUnit<PropUnit>(1), 1, 3);
        var last = board.LastLine;
        new ReviveReorder().Reorder(board);
        var all = new List<Unit>();
        foreach (var unit in board.AllUnits()) all.Add(unit);
        // No unit may be lost or duplicated, and every unit's Line and Column must point back to
        // itself on the board.
        Assert.True(all.Count == units.Count && all.ToHashSet().SetEquals(units));
        Assert.All(units, u =>
        {
            Assert.Same(u, board.Get(u.Line, u.Column));
            Assert.InRange(u.Line, last - 1, last);
        });
        Assert.Equal(last, board.LastLine);
        var monsters = units.OfType<MonsterUnit>().ToList();
        // Every monster left on the last line has more hp than any monster on an earlier line.
        Assert.True(monsters.Where(m => m.Line == last).Min(m => m.Hp) > monsters.Where(m => m.Line < last).Max(m => m.Hp));
    }
}

public class TimeControllerTests : SceneTest
{
    private static TimeController Controller()
    {
        var controller = new GameObject("Time").AddComponent<TimeController>();
        controller.Initialize();
        // As the tests show, this sets a 2-second delay before the game scale of 1.5 applies, and
        // a recall multiplier of 2.
        controller.SetTimeConfig(2f, 1.5f);
        controller.SetRecallTimeConfig(2f);
        return controller;
    }

    [Fact]
    public void AFlightRunsAtOneThenAtTheGameScaleAfterTheDelayAndARoundResetsIt()
    {
        var time = Controller();
        time.OnEmitStart();
        EngineLoop.Run(1.5f, 0.1f);
        Assert.Equal(1f, Time.timeScale);
        EngineLoop.Run(1f, 0.1f);
        Assert.Equal(1.5f, Time.timeScale);
        time.OnRoundStart();
        EngineLoop.Run(3f, 0.1f);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void RecallMultipliesTheScaleAndTheDelayCountsRealSeconds()
    {
        var time = Controller();
        time.OnEmitStart();
        // During recall the scale is doubled: 1 becomes 2, and after the delay 1.5 becomes 3. A
        // new round drops the recall.
        time.StartImmortalRecycle();
        EngineLoop.Run(1.5f, 0.1f);
        Assert.Equal(2f, Time.timeScale);
        EngineLoop.Run(1f, 0.1f);
        Assert.Equal(3f, Time.timeScale);
        time.OnRoundStart();
        time.OnEmitStart();
        EngineLoop.Run(2.5f, 0.1f);
        Assert.Equal(1.5f, Time.timeScale);
    }

    [Fact]
    public void PauseStopsTimeAndTheDelayClockAndResumeBringsBackTheScale()
    {
        var time = Controller();
        time.OnEmitStart();
        EngineLoop.Run(2.5f, 0.1f);
        time.OnGamePause();
        Assert.Equal(0f, Time.timeScale);
        EngineLoop.Run(1f, 0.1f);
        Assert.Equal(0f, Time.timeScale);
        time.OnGameResume();
        Assert.Equal(1.5f, Time.timeScale);
        // A scale set while paused waits for the resume.
        time.OnGamePause();
        time.OnRoundStart();
        Assert.Equal(0f, Time.timeScale);
        time.OnGameResume();
        Assert.Equal(1f, Time.timeScale);
        time.OnEmitStart();
        // The 5 paused seconds do not count toward the delay. With 1.5 s before the pause, 0.3 s
        // more stays below 2 and keeps the scale at 1, and 0.4 more passes 2 and brings in 1.5.
        EngineLoop.Run(1.5f, 0.1f);
        time.OnGamePause();
        EngineLoop.Run(5f, 0.1f);
        time.OnGameResume();
        EngineLoop.Run(0.3f, 0.1f);
        Assert.Equal(1f, Time.timeScale);
        EngineLoop.Run(0.4f, 0.1f);
        Assert.Equal(1.5f, Time.timeScale);
    }
}

public class EnterTrigger2DTests : SceneTest
{
    /// <summary>
    /// A kinematic circle starts at y = 3 and moves down at 5 units a second. In 1.2 s it travels 6
    /// units, passing the wall at y = 0 and ending near y = -3.
    /// </summary>
    private static Collider2D Mover(string layer, float x)
    {
        var go = new GameObject(layer) { layer = LayerMask.NameToLayer(layer) };
        go.transform.position = new Vector3(x, 3f, 0f);
        var body = go.AddComponent<Rigidbody2D>();
        body.isKinematic = true;
        body.velocity = new Vector2(0f, -5f);
        return go.AddComponent<CircleCollider2D>();
    }

    [Fact]
    public void OnlyABodyOnAWatchedLayerRaisesOnTriggerOnceAsItPassesThrough()
    {
        var go = new GameObject("Wall");
        go.AddComponent<Rigidbody2D>().isKinematic = true;
        var box = go.AddComponent<BoxCollider2D>();
        box.isTrigger = true;
        box.size = new Vector2(6f, 0.5f);
        var trigger = go.AddComponent<EnterTrigger2D>();
        // The monster at x = -1 and the prop at x = 1 both cross the 6-wide box. Only the monster
        // layer is watched, so it alone is reported, and only once.
        trigger.SetLayerMask(LayerMask.GetMask("Monster"));
        var entered = new List<Collider2D>();
        trigger.OnTrigger += entered.Add;
        var monster = Mover("Monster", -1f);
        Mover("Prop", 1f);
        EngineLoop.Run(1.2f, 0.02f);
        Assert.True(monster.transform.position.y < -2f);
        Assert.Equal(new[] { monster }, entered);
    }
}
