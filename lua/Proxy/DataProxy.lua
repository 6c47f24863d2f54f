-- CSharpProxy.DataProxy: the data C# fetches by id (Repository caches, SwordFactory).
-- C# turns each function into a delegate; out parameters come back as return values, in order.
local Sound = require 'Data.Sound'
local Effect = require 'Data.Effect'
local Monster = require 'Data.Monster'
local Skill = require 'Data.Skill'
local Sword = require 'Data.Sword'
local log = require 'Log'

local M = {}

local function find(tbl, kind, id)
    local value = tbl[id]
    if value == nil then
        log(string.format('%s: unknown id %s', kind, tostring(id)))
    end
    return value
end

-- id -> sound asset name
function M.GetSound(id)
    return find(Sound, 'GetSound', id)
end

-- id -> effect asset name
function M.GetEffect(id)
    return find(Effect, 'GetEffect', id)
end

-- id -> table with the UnitData fields
function M.GetMonster(id)
    return find(Monster, 'GetMonster', id)
end

-- id -> table with the SkillData fields
function M.GetSkill(id)
    return find(Skill, 'GetSkill', id)
end

function M.CountUnlockedSwords()
    return #Sword.unlocked
end

-- -> res, number, damage of the basic sword
function M.GetPhaseInfo()
    local phase = Sword.phase
    return phase.res, phase.number, phase.damage
end

-- 1-based index -> swordId, res, damage
function M.GetUnlockedSword(index)
    local sword = Sword.unlocked[index]
    if not sword then
        log('GetUnlockedSword: no sword ' .. tostring(index))
        return 0, '', 0
    end
    return sword.id, sword.res, sword.damage
end

-- -> skill id, sword id, usable count
function M.GetUnlockedSwordSkill()
    local s = Sword.skill
    return s.skill, s.sword, s.count
end

return M
