namespace ImmortalSword.Battle.Enemy
{
    /// <summary>
    /// How a unit answers a hit. FightingRule deals damage for Normal, ignores Nothing, lets
    /// Blocked through only when shields are ignored, and treats the rest as a precise hit
    /// (Critical doubles the damage).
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
        /// The same outcome as Nothing, under the name PropUnit uses: a prop acts on its own hit.
        /// </summary>
        Miss = Nothing,
    }
}
