-- The stage: lines of six columns, each { monster id, hp } (id 0 = empty cell; props take no hp).
-- The first `first` lines are spawned at game start, the rest one per legion round.
-- A big unit (size 2) also covers the next column of its line and one cell in the lines above and
-- below, so those are left empty here; the proxy drops whatever does not fit the board anyway.
return {
    first = 3,
    lines = {
        { {101, 10}, {0, 0},   {101, 10}, {0, 0},   {101, 10}, {0, 0} },
        { {0, 0},    {102, 40}, {0, 0},   {222, 20}, {0, 0},   {101, 10} },
        { {101, 10}, {0, 0},   {310, 0},  {0, 0},   {101, 10}, {0, 0} },
        { {223, 20}, {101, 15}, {0, 0},   {0, 0},   {327, 0},  {101, 15} },
        { {0, 0},    {102, 50}, {0, 0},   {101, 15}, {0, 0},   {0, 0} },
        { {101, 15}, {0, 0},   {0, 0},    {101, 15}, {0, 0},   {101, 15} },
        { {101, 20}, {101, 20}, {0, 0},   {101, 20}, {101, 20}, {0, 0} },
        { {0, 0},    {101, 20}, {0, 0},   {0, 0},   {101, 20}, {0, 0} },
    },
}
