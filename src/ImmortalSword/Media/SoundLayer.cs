/*
 * Sound layers; Count comes after the last real layer and equals their number, two.
 */
namespace ImmortalSword.Media
{
    public enum SoundLayer
    {
        Default = 0,
        Battle,
        Count
    }
}
