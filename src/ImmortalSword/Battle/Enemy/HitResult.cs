namespace ImmortalSword.Battle.Enemy
{
    /// <summary>
    /// How a unit answers a hit. FightingRule deals damage for Normal, ignores Nothing, lets
    /// Blocked through only when shields are ignored, reports Miss without damage, and treats the
    /// rest as a precise hit (Critical doubles the damage).
    /// </summary>
    public enum HitResult
    {
        Normal,
        /// <summary>
        /// A shield took the hit.
        /// </summary>
        Blocked,
        /// <summary>
        /// The hole of a broken shield was hit.
        /// </summary>
        Precise,
        /// <summary>
        /// The hole of a weak spot was hit.
        /// </summary>
        Critical,
        /// <summary>
        /// Not a hit for the rule: no damage and no hit callback.
        /// </summary>
        Nothing,
        /// <summary>
        /// A prop acted on its own hit: the rule deals no damage but still reports the hit.
        /// </summary>
        Miss,
    }
}
