namespace ImmortalSword.Battle.Enemy
{
    /// <summary>
    /// The state of a monster's border, which decides the sprites shown and how hits resolve.
    /// </summary>
    public enum BorderType
    {
        Normal,
        /// <summary>
        /// Blocks every hit.
        /// </summary>
        Shield,
        /// <summary>
        /// Blocks every hit except those through the hole.
        /// </summary>
        BrokenShield,
        /// <summary>
        /// A hit through the hole is critical.
        /// </summary>
        WeakSpot,
    }
}
