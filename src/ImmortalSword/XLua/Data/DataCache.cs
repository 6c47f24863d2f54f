/*
 * Builds caches keyed by uint id, each around a fetch function taken from a dotted Lua global
 * path, and defines the row types those functions return. Each factory method names one Lua
 * function, so what a cache holds is whatever that function returns for an id. The row classes
 * have only public fields and are marked for xLua's generated bindings, so their field names match
 * the keys used on the Lua side.
 */
using SelmeTix.Algorithm;
using XLua;

namespace ImmortalSword.XLua.Data
{
    public class Cache<T> : DataCache<uint, T>
    {
        public Cache(FetchData<uint, T> fetchData)
            : base(fetchData)
        {
        }
    }

    public static class CacheFactory
    {
        /// <summary>
        /// When the path cannot be read, LuaHelper logs the error and returns the default value,
        /// and the cache is built around that.
        /// </summary>
        private static Cache<T> CreateCache<T>(string script)
        {
            var fetch = LuaHelper.GetInPath<FetchData<uint, T>>(script);
            return new Cache<T>(fetch);
        }

        /// <summary>
        /// 缓存bundle和资源的对应关系
        /// </summary>
        public static Cache<string> CreateAssetPathCache()
        {
            return CreateCache<string>("");
        }

        public static Cache<string> CreateSoundCache()
        {
            return CreateCache<string>("CSharpProxy.DataProxy.GetSound");
        }

        public static Cache<UnitData> CreateMonsterCache()
        {
            return CreateCache<UnitData>("CSharpProxy.DataProxy.GetMonster");
        }

        public static Cache<SkillData> CreateSkillCache()
        {
            return CreateCache<SkillData>("CSharpProxy.DataProxy.GetSkill");
        }

        public static Cache<string> CreateEffectCache()
        {
            return CreateCache<string>("CSharpProxy.DataProxy.GetEffect");
        }
    }

    [LuaCallCSharp, GCOptimize]
    public class SkillData
    {
        /// <summary>
        /// The target, trigger time, round time, state and value fields repeat the same five
        /// entries for slots 1 to 3.
        /// </summary>
        public uint id;
        public string icon;
        public int name;
        public int dec;
        public string effect_3d;
        public string effect_3d_hit;
        public int damage_delay;
        public int target_1;
        public int trigger_time_1;
        public int round_time_1;
        public int state_1;
        public int value_1;
        public int target_2;
        public int trigger_time_2;
        public int round_time_2;
        public int state_2;
        public int value_2;
        public int target_3;
        public int trigger_time_3;
        public int round_time_3;
        public int state_3;
        public int value_3;
    }

    [LuaCallCSharp, GCOptimize]
    public class UnitData
    {
        public uint id;
        public int buff_show;
        public int type;
        public int size;
        public string icon;
        public string icon2;
        public uint skill;
        public string type_word;
    }

    [LuaCallCSharp, GCOptimize]
    public class UnitStageData
    {
        public uint id;
        public uint monster_id;
        public int hp_min;
        public int hp_max;
    }
}
