/*
 * Callbacks that return sword, player and sword-skill data through out parameters rather than
 * return values.
 */
namespace ImmortalSword.Battle.Player {
    public delegate void GetSwordInfo(int index, out int swordId, out string res, out int damage);
    public delegate void GetPlayerInfo(out string res, out int number, out int damage);
    public delegate void GetSwordSkill(out uint skill, out int sword, out int count);
}
