/*
 * Delegate for a callback that takes no arguments and returns an int.
 */
using ImmortalSword.Battle.Config;

namespace ImmortalSword.Battle.Player
{
    public delegate int GetRealmDamage();
}
