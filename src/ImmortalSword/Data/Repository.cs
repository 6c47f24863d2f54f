using ImmortalSword.XLua.Data;

namespace ImmortalSword.Data
{
    /// <summary>
    /// Shared lookup caches for sound, monster unit, skill and effect data, built once when the
    /// class is first initialized.
    /// </summary>
    public static class Repository
    {
        public static readonly Cache<string> Sound = CacheFactory.CreateSoundCache();
        public static readonly Cache<UnitData> Unit = CacheFactory.CreateMonsterCache();
        public static readonly Cache<SkillData> Skill = CacheFactory.CreateSkillCache();
        public static readonly Cache<string> Effect = CacheFactory.CreateEffectCache();
    }
}
