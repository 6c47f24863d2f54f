-- Effect id -> asset name, for the id-based effects (Media.Effect through Repository.Effect).
-- The names are plain placeholders: a host registers each one as a blank prefab.
return {
    [101] = 'fx_season_spring',
    [102] = 'fx_season_autumn',
    [103] = 'fx_season_winter',

    [1001] = 'fx_chain_hit',
    [1002] = 'fx_column_hit',
    [1003] = 'fx_line_hit',
    [1004] = 'fx_point_hit_1',
    [1005] = 'fx_point_hit_2',
    [1006] = 'fx_point_hit_3',
    [1007] = 'fx_x_light_hit',
    [1008] = 'fx_hit_dead',

    [1101] = 'fx_coin',
    [1102] = 'fx_dark_cloud',
    [1104] = 'fx_reinforce_super',
    [1106] = 'fx_smoke',

    [1201] = 'fx_summon',
    [1202] = 'fx_fire_revive_light',
    [1203] = 'fx_revive',
    [1204] = 'fx_devour',
    [1205] = 'fx_buff_devour',
    [1207] = 'fx_fast_move',
    [1208] = 'fx_suck',
    [1210] = 'fx_sec_kill',
    [1211] = 'fx_treat_line',
    [1212] = 'fx_heal',
}
