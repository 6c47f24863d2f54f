namespace ImmortalSword.Battle.Buff
{
    /// <summary>
    /// What a new buff does to one already in the list.
    /// </summary>
    public enum AddResult
    {
        /// <summary>
        /// Both stay.
        /// </summary>
        Accept,
        /// <summary>
        /// The existing buff is removed, then the new one is added.
        /// </summary>
        Remove,
        /// <summary>
        /// The new buff is refused.
        /// </summary>
        Reject,
    }
}
