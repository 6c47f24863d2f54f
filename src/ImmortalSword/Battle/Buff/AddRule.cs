/*
 * Builds an 8 by 8 table that decides what happens when a buff of one type is added while a buff
 * of another type is already present. The constructor fills in the defaults, and then InitRule
 * overrides a few specific pairs. Check reads the table with the incoming type as the row and the
 * existing type as the column.
 */
namespace ImmortalSword.Battle.Buff
{
    public class AddRule
    {
        /// <summary>
        /// Every BuffType value cast to int must be below 8, or Check indexes past the table.
        /// </summary>
        private const int TypeMax = 8;
        private readonly AddResult[][] _ruleMap;

        public AddRule()
        {
            _ruleMap = new AddResult[TypeMax][];
            for (int i = 0; i < TypeMax; i++)
            {
                _ruleMap[i] = new AddResult[TypeMax];
                for (int j = 0; j < TypeMax; j++)
                {
                    // With these defaults, a new buff replaces an existing one of the same type,
                    // and buffs of different types coexist.
                    if (i == j)
                    {
                        //移除自己
                        _ruleMap[i][j] = AddResult.Remove;
                    }
                    else
                    {
                        _ruleMap[i][j] = AddResult.Accept;
                    }
                }
            }
            // This must run after the default fill so that its entries overwrite the defaults.
            InitRule();
        }

        private void InitRule()
        {
            // This lets Alpha buffs stack instead of replacing each other. The order of the pair
            // matters: Check(Burn, Alpha) gives Remove, while Check(Alpha, Burn) gives Reject.
            _ruleMap[(int)BuffType.Alpha][(int)BuffType.Alpha] = AddResult.Accept;
            _ruleMap[(int)BuffType.Alpha][(int)BuffType.Burn] = AddResult.Reject;
            _ruleMap[(int)BuffType.Burn][(int)BuffType.Alpha] = AddResult.Remove;
            
            _ruleMap[(int)BuffType.Burn][(int)BuffType.Shield] = AddResult.Reject;
            _ruleMap[(int)BuffType.Shield][(int)BuffType.Burn] = AddResult.Remove;
        }

        public AddResult Check(BuffType incoming, BuffType existing)
        {
            return _ruleMap[(int) incoming][(int) existing];
        }
    }
}
