namespace ImmortalSword.Battle.Enemy
{
    /// <summary>
    /// Border shapes. Each name is the name of its border prefab, and the values run from 0 to
    /// BorderFactory.ShapeNumber - 1 because they index the pools.
    /// </summary>
    public enum ShapeType
    {
        Circle,
        Triangle,
        Square,
        Pentagon,
        Hexagon,
    }
}
