namespace ImmortalSword.Battle.Buff
{
    /// <summary>
    /// The value is a BuffFactory key and an AddRule index, so every type that is added must be
    /// below AddRule.TypeMax.
    /// </summary>
    public enum BuffType
    {
        Alpha,
        Burn,
        Freeze,
        Seal,
        Reinforce,
        Shield,
        Iron,
        Cyclone,
        /// <summary>
        /// A marker that nothing adds yet.
        /// </summary>
        Immune,
    }
}
