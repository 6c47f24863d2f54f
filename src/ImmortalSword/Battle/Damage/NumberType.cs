namespace ImmortalSword.Battle.Damage
{
    /// <summary>
    /// The style of a floating number: Treat shows "+", the others "-".
    /// </summary>
    public enum NumberType
    {
        Hurt,
        Treat,
        Critical,
    }
}
