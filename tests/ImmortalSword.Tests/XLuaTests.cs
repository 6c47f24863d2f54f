/*
 * Tests the bridge between C# and the Lua environment held by the XLuaManager singleton. They
 * cover Lua building C# objects through their wraps, C# battle-proxy calls reaching Lua tables,
 * Repository caching data read from the Lua data proxy, LuaHelper falling back to defaults on Lua
 * errors, multiple returns mapped onto out-parameter delegates, and Reflect writing private
 * fields. Every test shares one LuaEnv, so any test that replaces a Lua global saves it first and
 * restores it in a finally block. CaptureConsole lets tests assert on text written to the console.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ImmortalSword.Battle.Player;
using ImmortalSword.Data;
using ImmortalSword.XLua;
using ImmortalSword.XLua.Data;
using ImmortalSword.XLua.Interface;
using XLua;
using Xunit;

namespace ImmortalSword.Tests
{
    /// <summary>A plain class with a private field, for Reflect.</summary>
    public class ReflectTarget
    {
        /// <summary>
        /// These fields have no setters, so the read-only properties below can only show a value
        /// written from Lua through Reflect.
        /// </summary>
        private int secret;
        private float ratio;

        public int Secret => secret;

        public float Ratio => ratio;
    }

    public class XLuaTests : SceneTest
    {
        /// <summary>
        /// Every test gets the same LuaEnv instance, so globals set in one test remain visible to
        /// the next.
        /// </summary>
        private static LuaEnv Env => MonoSingleton<XLuaManager>.Instance.GetLuaEnv();

        /// <summary>
        /// Redirects Console.Out to a StringWriter while action runs. The finally block restores
        /// the previous writer even if action throws, so later output goes to the real console
        /// again. The captured text is returned only when action completes.
        /// </summary>
        internal static string CaptureConsole(Action action)
        {
            var old = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(old);
            }

            return writer.ToString();
        }

        [Fact]
        public void LuaCreatesSystemConfigThroughItsWrap()
        {
            // pcall returns false when assigning an unknown member raises a Lua error, so the
            // fourth result shows that the wrap refuses undeclared fields.
            var results = Env.DoString(@"
                local config = CS.ImmortalSword.XLua.Data.SystemConfig()
                config.behead_amount = 3
                config.behead_param = 0.5
                local ok = pcall(function() config.unknown = 1 end)
                return config, config.behead_amount, config.behead_param, ok");
            var config = Assert.IsType<SystemConfig>(results[0]);
            Assert.Equal(3, config.behead_amount);
            Assert.Equal(0.5f, config.behead_param);
            // Values read back from Lua arrive as long for integers and double for floats, hence
            // 3L and 0.5 rather than int and float.
            Assert.Equal(3L, results[1]);
            Assert.Equal(0.5, results[2]);
            Assert.Equal(false, results[3]);
        }

        [Fact]
        public void LuaJoinsTheQQGroupAndMakesAGameLaunch()
        {
            object[] results = null;
            // The join call is expected to print the URL it opens, which is why console output is
            // captured here.
            var output = CaptureConsole(() => results = Env.DoString("CS.AddQQTool.joinQQGroup() return CS.GameLaunch()"));
            Assert.Contains("Application.OpenURL " + AddQQTool.GroupUrl, output);
            Assert.IsType<GameLaunch>(results[0]);
        }

        [Fact]
        public void EachBattleProxyCallReachesLuaWithItsArguments()
        {
            // Swaps the proxy for a recorder table whose __index returns a function for any name.
            // Each function asserts it was called with colon syntax, so self is the table, and
            // appends the name and its tostring'd arguments, joined by commas, to ProxyCalls.
            // SavedProxy keeps the real proxy.
            Env.DoString(@"
                SavedProxy = CSharpProxy.BattleProxy
                ProxyCalls = {}
                CSharpProxy.BattleProxy = setmetatable({}, { __index = function(t, name)
                    return function(self, ...)
                        assert(self == t)
                        local parts = { name }
                        for _, v in ipairs({ ... }) do parts[#parts + 1] = tostring(v) end
                        ProxyCalls[#ProxyCalls + 1] = table.concat(parts, ',')
                    end
                end })");
            try
            {
                var proxy = LuaInterfaceHelper.GetBattleProxy();
                proxy.Initial();
                proxy.Release();
                proxy.OnGameInit();
                proxy.OnGameStart();
                proxy.OnPlayerRoundStart();
                proxy.OnNextRound(7, 1, 2, 3, 4, 5, 6);
                proxy.OnSkipRound();
                proxy.OnMoveComplete(true);
                proxy.OnGameOver(1);
                proxy.OnGameRelease();
                proxy.OnUnitHit(2);
                // 4000000000u is beyond int range, and the expected text shows it arriving intact;
                // -2f prints as -2.0 because Lua's tostring keeps the decimal point of a float.
                proxy.OnMonsterDead(4000000000u, 1.5f, -2f, 1);
                proxy.OnLegionRetreat(3);
                proxy.OnAddSword();
                proxy.OnSplitSword();
                proxy.OnEmitStart();
                proxy.DisplayRune(29u);
                var calls = Env.DoString("return table.concat(ProxyCalls, ';')")[0];
                // The calls are joined with semicolons in call order, so this also checks that
                // each C# method reached Lua exactly once and in sequence.
                Assert.Equal("Initial;Release;OnGameInit;OnGameStart;OnPlayerRoundStart;OnNextRound,7,1,2,3,4,5,6;OnSkipRound;" +
                             "OnMoveComplete,true;OnGameOver,1;OnGameRelease;OnUnitHit,2;OnMonsterDead,4000000000,1.5,-2.0,1;" +
                             "OnLegionRetreat,3;OnAddSword;OnSplitSword;OnEmitStart;DisplayRune,29", calls);
            }
            finally
            {
                // Restores the real proxy so that later tests do not run against the recorder.
                Env.DoString("CSharpProxy.BattleProxy = SavedProxy");
            }
        }

        [Fact]
        public void BattleProxyCallOfAMissingFunctionThrows()
        {
            // An empty table makes every function lookup miss.
            Env.DoString("SavedProxy = CSharpProxy.BattleProxy CSharpProxy.BattleProxy = {}");
            try
            {
                var error = Assert.Throws<LuaException>(() => LuaInterfaceHelper.GetBattleProxy().OnEmitStart());
                Assert.Contains("no such function OnEmitStart", error.Message);
            }
            finally
            {
                Env.DoString("CSharpProxy.BattleProxy = SavedProxy");
            }
        }

        [Fact]
        public void RepositoryFetchesFromDataProxyOnceAndCaches()
        {
            // The skill id is read from Lua directly so it is not hard-coded; Convert.ToUInt32
            // turns the long Lua returns into a uint.
            var skillId = Env.DoString("return CSharpProxy.DataProxy.GetMonster(" + MonsterId + ").skill")[0];
            var sound = Repository.Sound.Get(SoundId);
            var unit = Repository.Unit.Get(MonsterId);
            var skill = Repository.Skill.Get(Convert.ToUInt32(skillId));
            Assert.Equal(Env.DoString($"return CSharpProxy.DataProxy.GetSound({SoundId})")[0], sound);
            Assert.Equal(MonsterId, unit.id);
            Assert.Equal(unit.skill, skill.id);
            // A non-zero state_1 shows the skill record was actually filled from Lua data.
            Assert.NotEqual(0, skill.state_1);

            // A second fetch would make new objects: the same ones come back from the cache.
            Assert.Same(sound, Repository.Sound.Get(SoundId));
            Assert.Same(unit, Repository.Unit.Get(MonsterId));
        }

        /// <summary>
        /// The test relies on sound 50 and monster 222 existing in the Lua data.
        /// </summary>
        private const uint SoundId = 50;
        private const uint MonsterId = 222;

        [Fact]
        public void LuaHelperLogsAndReturnsDefaultOnALuaError()
        {
            // Broken's __index raises on any key, so both the path lookup and the table read hit a
            // Lua error.
            Env.DoString("Broken = setmetatable({}, { __index = function() error('broken table') end })");
            int number = -1;
            int table = -1;
            var output = CaptureConsole(() =>
            {
                LuaHelper.DoString("this is not lua");
                number = LuaHelper.GetInPath<int>("Broken.value");
                table = LuaHelper.Get<int>("Broken");
            });
            Assert.Equal(0, number);
            Assert.Equal(0, table);
            // Each of the three failing calls must log one "Error:". For example, three
            // occurrences split the text into four pieces, and four minus one is three.
            Assert.Equal(3, output.Split("Error:").Length - 1);
        }

        [Fact]
        public void SwordDataAnswersThroughOutParameterDelegates()
        {
            var count = LuaHelper.GetInPath<Func<int>>("CSharpProxy.DataProxy.CountUnlockedSwords")();
            Assert.True(count > 0);
            // The delegate receives Lua's three return values as out parameters. The direct
            // DoString results are long for integers, so number and damage are cast before
            // comparing.
            LuaHelper.GetInPath<GetPlayerInfo>("CSharpProxy.DataProxy.GetPhaseInfo")(out var model, out var number, out var damage);
            var phase = Env.DoString("return CSharpProxy.DataProxy.GetPhaseInfo()");
            Assert.Equal(phase[0], model);
            Assert.Equal(phase[1], (long)number);
            Assert.Equal(phase[2], (long)damage);

            // count is passed as the argument, a value the previous assertion proved positive.
            LuaHelper.GetInPath<GetSwordInfo>("CSharpProxy.DataProxy.GetUnlockedSword")(count, out var swordId, out var res, out damage);
            var sword = Env.DoString($"return CSharpProxy.DataProxy.GetUnlockedSword({count})");
            Assert.Equal(new object[] { (long)swordId, res, (long)damage }, sword);

            LuaHelper.GetInPath<GetSwordSkill>("CSharpProxy.DataProxy.GetUnlockedSwordSkill")(out var skill, out var skillSword, out var times);
            var answer = Env.DoString("return CSharpProxy.DataProxy.GetUnlockedSwordSkill()");
            Assert.Equal(new object[] { (long)skill, (long)skillSword, (long)times }, answer);
        }

        [Fact]
        public void ReflectSetsAPrivateFieldFromLua()
        {
            // Lua-side typeof supplies the System.Type that GetPrivateField searches by name; the
            // Set calls then write 42 and 0.25 through the returned fields.
            var target = Assert.IsType<ReflectTarget>(Env.DoString(@"
                local Reflect = CS.ImmortalSword.LuaApi.Reflect
                local target = CS.ImmortalSword.Tests.ReflectTarget()
                local type = typeof(CS.ImmortalSword.Tests.ReflectTarget)
                Reflect.SetInt32Field(target, Reflect.GetPrivateField(type, 'secret'), 42)
                Reflect.SetFloatField(target, Reflect.GetPrivateField(type, 'ratio'), 0.25)
                return target")[0]);
            Assert.Equal(42, target.Secret);
            Assert.Equal(0.25f, target.Ratio);
        }
    }
}
