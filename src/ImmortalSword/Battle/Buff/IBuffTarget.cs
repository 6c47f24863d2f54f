namespace ImmortalSword.Battle.Buff
{
    /// <summary>
    /// Anything that owns a BuffList (MonsterUnit, Sword). Buffs test the concrete type, so no
    /// member is called through the interface.
    /// </summary>
    public interface IBuffTarget
    {
    }
}
