-- The hero's swords. res names a sword model; the names are plain placeholders that a host
-- registers as blank prefabs.
local M = {}

-- The basic sword of the current phase: model, how many the hero throws, damage of each.
M.phase = { res = 'Sword_01', number = 3, damage = 10 }

-- Unlocked extra swords, in slot order (C# asks for them by 1-based index).
M.unlocked = {
    { id = 2, res = 'Sword_02', damage = 15 },
    { id = 3, res = 'Sword_03', damage = 20 },
}

-- The rune skill carried by an unlocked sword, and how many times it can be used.
M.skill = { skill = 2002, sword = 2, count = 1 }

return M
