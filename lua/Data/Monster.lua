-- Units (UnitData) by id. icon, icon2 and type_word are sprite names in the monster head atlas;
-- they are plain placeholders that a host registers as blank sprites.
-- type: 0 Normal, 1 Elite, 2 Boss, 3 Prop (UnitType). size: 1 small, 2 big.
-- skill: a Skill id (0 = none); for a monster it names a feature, for a prop the prop's effect.
local M = {
    -- plain monsters
    [101] = { type = 0, size = 1, icon = 'Monster_101', skill = 0 },
    [102] = { type = 1, size = 2, icon = 'Monster_102', skill = 0 },

    -- one monster per feature (FeatureFactory), id 200 + feature id
    [215] = { type = 0, size = 1, icon = 'Monster_215', skill = 1015, type_word = 'Word_Treat' },
    [216] = { type = 0, size = 1, icon = 'Monster_216', skill = 1016, type_word = 'Word_StateSwitch' },
    [217] = { type = 1, size = 2, icon = 'Monster_217', skill = 1017, type_word = 'Word_Devour' },
    [218] = { type = 0, size = 1, icon = 'Monster_218', skill = 1018, type_word = 'Word_FastMove' },
    [219] = { type = 1, size = 2, icon = 'Monster_219', skill = 1019, type_word = 'Word_Division' },
    [220] = { type = 0, size = 1, icon = 'Monster_220', skill = 1020, type_word = 'Word_Rotate' },
    [221] = { type = 0, size = 1, icon = 'Monster_221', skill = 1021, type_word = 'Word_Alpha' },
    [222] = { type = 0, size = 1, icon = 'Monster_222', skill = 1022, type_word = 'Word_Recovery' },
    [223] = { type = 0, size = 1, icon = 'Monster_223', skill = 1023, type_word = 'Word_CriticalHit' },
    [224] = { type = 0, size = 1, icon = 'Monster_224', skill = 1024, type_word = 'Word_Defense' },
    [225] = { type = 0, size = 1, icon = 'Monster_225', skill = 1025, type_word = 'Word_Burst' },
    [226] = { type = 0, size = 1, icon = 'Monster_226', skill = 1026, type_word = 'Word_Cyclone' },

    -- one prop per prop type (PropFactory), id 300 + prop type; icon2 is the Lightning column icon
    [310] = { type = 3, size = 1, icon = 'Prop_310', skill = 1010 },
    [311] = { type = 3, size = 1, icon = 'Prop_311', skill = 1011 },
    [312] = { type = 3, size = 1, icon = 'Prop_312', skill = 1012 },
    [313] = { type = 3, size = 1, icon = 'Prop_313', skill = 1013 },
    [314] = { type = 3, size = 1, icon = 'Prop_314', skill = 1014 },
    [327] = { type = 3, size = 1, icon = 'Prop_327', skill = 1027 },
    [328] = { type = 3, size = 1, icon = 'Prop_328', skill = 1028 },
    [331] = { type = 3, size = 1, icon = 'Prop_331', icon2 = 'Prop_331_2', skill = 1031 },
    [332] = { type = 3, size = 1, icon = 'Prop_332', skill = 1032 },
    [333] = { type = 3, size = 1, icon = 'Prop_333', skill = 1033 },
    [336] = { type = 3, size = 1, icon = 'Prop_336', skill = 1036 },

    -- what a Burst monster turns into when it dies (BurstFeature: unit 601)
    [601] = { type = 3, size = 1, icon = 'Prop_601', skill = 1028 },
}

for id, unit in pairs(M) do
    unit.id = id
    unit.buff_show = unit.buff_show or 0
end

return M
