-- Skills (SkillData) by id. Fields left out read as 0 (numbers) or null (strings) in C#.
-- state_1 picks what the skill does; value_1, round_time_1, trigger_time_1 and target_1 are read
-- as the C# class for that state reads them. icon is a placeholder sprite name.
-- effect_3d / effect_3d_hit name rune effects (EffectConfig.runes); null plays nothing.
local M = {
    -- Monster features (FeatureFactory), id 1000 + feature id.
    [1015] = { state_1 = 15, value_1 = 10 },                   -- Treat: heals a neighbour 10% max hp each round
    [1016] = { state_1 = 16, round_time_1 = 2 },               -- StateSwitch: shield on/off every 2 rounds
    [1017] = { state_1 = 17, value_1 = 1, round_time_1 = 3 },  -- Devour: 1 smaller neighbour every 3 rounds
    [1018] = { state_1 = 18 },                                 -- FastMove
    [1019] = { state_1 = 19, value_1 = 50, target_1 = 101 },   -- Division: two 101s with 50% max hp each
    [1020] = { state_1 = 20 },                                 -- Rotate
    [1021] = { state_1 = 21 },                                 -- Alpha
    [1022] = { state_1 = 22, value_1 = 10 },                   -- Recovery: heals itself 10% max hp each round
    [1023] = { state_1 = 23 },                                 -- CriticalHit
    [1024] = { state_1 = 24 },                                 -- Defense
    [1025] = { state_1 = 25 },                                 -- Burst: turns into unit 601
    [1026] = { state_1 = 26 },                                 -- Cyclone

    -- Props (PropFactory), id 1000 + prop type.
    [1010] = { state_1 = 10, value_1 = 100 },                  -- LineHit: 100% sword damage to the line
    [1011] = { state_1 = 11, value_1 = 100 },                  -- ColumnHit: 100% sword damage to the column
    [1012] = { state_1 = 12 },                                 -- RandomReflect
    [1013] = { state_1 = 13, value_1 = 50 },                   -- Split: the copy has 50% damage
    [1014] = { state_1 = 14 },                                 -- Devour: swallows the sword
    [1027] = { state_1 = 27 },                                 -- Add: one more sword
    [1028] = { state_1 = 28, value_1 = 50, round_time_1 = 2 }, -- Reinforce: +50% for 2 rounds
    [1031] = { state_1 = 31, value_1 = 100 },                  -- Lightning: line or column strike
    [1032] = { state_1 = 32, value_1 = 10 },                   -- Tornado: neighbours lose 10% max hp
    [1033] = { state_1 = 33, value_1 = 10, round_time_1 = 2 }, -- Fire: burn 10% max hp for 2 rounds
    [1036] = { state_1 = 36, value_1 = 3 },                    -- Mirror: extra mirror hp +3

    -- Runes (RuneFactory), id 2000 + task type. target_1: 1 one the player picks, 3 all monsters,
    -- 6 one at random.
    [2001] = { state_1 = 1, target_1 = 3, trigger_time_1 = 1, value_1 = 20,           -- ConstantHit
               effect_3d = 'rune_cast', effect_3d_hit = 'rune_hit', damage_delay = 300 },
    [2002] = { state_1 = 2, target_1 = 6, trigger_time_1 = 1, value_1 = 150,          -- PercentHit
               effect_3d = 'rune_cast', effect_3d_hit = 'rune_hit', damage_delay = 300 },
    [2003] = { state_1 = 3, target_1 = 1, trigger_time_1 = 1,                         -- FatalHit
               effect_3d = 'rune_cast', effect_3d_hit = 'rune_hit', damage_delay = 300 },
    [2005] = { state_1 = 5, target_1 = 3, round_time_1 = 2,                           -- Freeze
               effect_3d = 'rune_cast', damage_delay = 300 },
    [2006] = { state_1 = 6, target_1 = 5, value_1 = 1,                                -- Retreat
               effect_3d = 'rune_cast', damage_delay = 300 },
    [2007] = { state_1 = 7, target_1 = 5,                                             -- Reorder
               effect_3d = 'rune_cast', damage_delay = 300 },
    [2008] = { state_1 = 8, value_1 = 50 },                                           -- ChainHit (passive)
    [2009] = { state_1 = 9, target_1 = 3, trigger_time_1 = 3, value_1 = 30,           -- ContinuePercentHit
               effect_3d = 'rune_cast', effect_3d_hit = 'rune_hit', damage_delay = 300 },
    [2026] = { state_1 = 26, value_1 = 2 },                                           -- ExtraAimReflect (passive)
    [2028] = { state_1 = 28, value_1 = 20 },                                          -- ReinforceSwords (passive)
    [2029] = { state_1 = 29, target_1 = 3, round_time_1 = 2,                          -- SealFeature
               effect_3d = 'rune_cast', damage_delay = 300 },
    [2030] = { state_1 = 30, target_1 = 310, value_1 = 2, trigger_time_1 = 3 },       -- GenerateBuff: LineHit props
    [2034] = { state_1 = 34 },                                                        -- ExtraMirror (passive)
    [2035] = { state_1 = 35 },                                                        -- Penetrate (passive)
}

for id, skill in pairs(M) do
    skill.id = id
    skill.icon = skill.icon or ('Skill_' .. id)
end

return M
