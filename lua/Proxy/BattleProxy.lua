-- CSharpProxy.BattleProxy: the IBattleProxy callbacks. C# calls each method with the table as self.
-- It drives the stage: the first lines at game start, one more each legion round, and a win when
-- the stage is spent and no monster is left.
local Stage = require 'Data.Stage'
local LineFit = require 'Proxy.LineFit'
local log = require 'Log'

local function LuaBattle()
    return CS.ImmortalSword.LuaApi.LuaBattle
end

local M = {}

local StartDelay = 1

-- State a test can read.
local function reset(self)
    self.round = 0        -- legion rounds (OnNextRound)
    self.playerRound = 0  -- player rounds
    self.nextLine = 1     -- next stage line to spawn
    self.spawned = 0      -- stage lines spawned
    self.kills = 0
    self.hits = 0
    self.result = nil     -- 1 win, 0 lose, once over
    self.cleared = false  -- GameOver(1) asked for
    self.newLine = 0      -- UnitBoard.NewLine, or above it (after retreats); sets the ease distance
end

local function takeLine(self)
    local line = Stage.lines[self.nextLine]
    if line then self.nextLine = self.nextLine + 1 end
    return line
end

-- The stage is won once its lines are spent and no monster is left.
local function checkCleared(self)
    if self.cleared or self.nextLine <= #Stage.lines then return end
    if LuaBattle().GetMonsterCount() == 0 then
        self.cleared = true
        LuaBattle().GameOver(1)
    end
end

function M:Initial()
    log('Initial')
    reset(self)
    local battle = LuaBattle()
    battle.OnLogin()
    -- Initial runs while the scene wakes: the start waits a second, as a start screen would, so the
    -- scene's Start methods have run and its factories have loaded.
    CS.SelmeTix.Time.Timer.SetTimeout(StartDelay, function()
        battle.GameStart() -- runs OnGameInit, then OnGameStart
    end, false)
end

function M:Release()
    log('Release')
end

function M:OnGameInit()
    log('OnGameInit')
    reset(self)
end

-- The board was just reset: the first lines go to lines 0, 1, ...
function M:OnGameStart()
    local below = nil
    for _ = 1, Stage.first do
        local line = takeLine(self)
        if not line then break end
        local args, sizes, any = LineFit.Fit(line, self.newLine, below)
        if any then
            LuaBattle().SpawnNewLine(table.unpack(args))
            self.spawned = self.spawned + 1
            self.newLine = self.newLine + 1
            below = sizes
        end
    end
    log(string.format('OnGameStart lines=%d', self.spawned))
end

function M:OnPlayerRoundStart()
    self.playerRound = self.playerRound + 1
    log('OnPlayerRoundStart ' .. self.playerRound)
end

-- Spawns a stage line behind the legion, whose back line is tailLn with spawn sizes cols
-- (0 = empty cell). Returns what it did, for the log.
local function spawnBehind(self, line, tailLn, cols)
    local held = false
    for i = 1, 6 do
        if cols[i] > 0 then held = true end
    end

    local battle = LuaBattle()
    local ln = tailLn + 1
    if not held then
        -- The legion is empty: a new line at the top, on a line of unknown parity.
        local args, _, any = LineFit.Fit(line, nil, nil)
        if any then battle.SpawnNewLine(table.unpack(args)) end
        return 'new line', any
    elseif ln < self.newLine then
        -- The back lines were cleared: fill the gap, easing down from the top.
        local args, _, any = LineFit.Fit(line, ln, cols)
        if any then battle.SpawnBrokenLine(self.newLine - ln, table.unpack(args)) end
        return 'broken line at ' .. ln, any
    else
        -- The back line is the newest line: the new line goes right above it.
        local args, _, any = LineFit.Fit(line, ln, cols)
        if any then battle.SpawnNewLine(table.unpack(args)) end
        return 'new line', any
    end
end

-- Before the legion advances: the next stage line comes in (MonsterLegion.TailLineInfo gives
-- tailLn and the spawn sizes of its six cells).
function M:OnNextRound(tailLn, col0, col1, col2, col3, col4, col5)
    self.round = self.round + 1
    local msg = 'no lines left'
    local line = takeLine(self)
    if line then
        local spawned
        msg, spawned = spawnBehind(self, line, tailLn, { col0, col1, col2, col3, col4, col5 })
        if spawned then self.spawned = self.spawned + 1 end
    end
    -- The advance that follows opens one more line at the top.
    self.newLine = self.newLine + 1
    log(string.format('OnNextRound tail=%d round=%d: %s', tailLn, self.round, msg))
    -- the last lines may hold props only
    checkCleared(self)
end

function M:OnSkipRound()
    log('OnSkipRound')
end

function M:OnMoveComplete(isAlert)
    log('OnMoveComplete alert=' .. tostring(isAlert))
end

function M:OnGameOver(win)
    self.result = win
    log('OnGameOver win=' .. tostring(win))
end

function M:OnGameRelease()
    log('OnGameRelease')
end

function M:OnUnitHit(type)
    self.hits = self.hits + 1
    log('OnUnitHit type=' .. tostring(type))
end

function M:OnMonsterDead(id, x, y, playerKill)
    self.kills = self.kills + 1
    local left = LuaBattle().GetMonsterCount()
    log(string.format('OnMonsterDead id=%s at (%.0f, %.0f) player=%s left=%s',
        tostring(id), x, y, tostring(playerKill), tostring(left)))
    checkCleared(self)
end

function M:OnLegionRetreat(lines)
    log('OnLegionRetreat lines=' .. tostring(lines))
end

function M:OnAddSword()
    log('OnAddSword')
end

function M:OnSplitSword()
    log('OnSplitSword')
end

function M:OnEmitStart()
    log('OnEmitStart')
end

-- A rune is ready to show; there is no UI here, so its cast goes on at once.
function M:DisplayRune(id)
    log('DisplayRune ' .. tostring(id))
    LuaBattle().ContinueRune()
end

return M
