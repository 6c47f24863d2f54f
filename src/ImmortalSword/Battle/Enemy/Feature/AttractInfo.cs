/*
 * Pairs a sword with a round number; the sword is fixed once the value is built, and the round
 * stays writable.
 */
namespace ImmortalSword.Battle.Enemy.Feature
{
    public struct AttractInfo
    {
        public readonly Player.Sword Sword;
        public int Round;

        public AttractInfo(Player.Sword sword, int round)
        {
            Sword = sword;
            Round = round;
        }
    }
}
