/*
 * Contract for a rule that reorders the units of a UnitBoard.
 */
namespace ImmortalSword.Battle.Enemy.Reorder {
    public interface IReorderRule {
        void Reorder(UnitBoard board);
    }
}
