-- Fits a stage line into a board line, as UnitBoard places units: a staggered grid where odd lines
-- have COLUMNS cells and even lines one fewer, and a big unit (size 2) at (ln, col) also covers
-- (ln, col + 1) and, in the lines below and above, column side(ln, col).
local Monster = require 'Data.Monster'

local M = {}

-- Cells of an odd line; matches the scene's matrixColumns.
M.COLUMNS = 6

-- Cells of line ln; with no known line, the count valid on either parity.
local function maxColumn(ln)
    if ln == nil or ln % 2 == 0 then return M.COLUMNS - 1 end
    return M.COLUMNS
end

-- The column a big unit at (ln, col) covers in the lines below and above.
local function side(ln, col)
    if ln % 2 == 0 then return col + 1 end
    return col
end

local function sizeOf(id)
    local unit = Monster[id]
    return unit and unit.size or 1
end

-- line: six { id, hp }. ln: the board line (nil = unknown, the legion is empty).
-- below: spawn sizes of line ln - 1 as MonsterLegion.TailLineInfo gives them (0 empty, 1 taken,
-- 2 anchor of a big unit), or nil when that line is empty.
-- Returns the 12 spawn arguments (id, hp per column), the spawn sizes of line ln and whether any
-- unit is left.
function M.Fit(line, ln, below)
    local sizes = { 0, 0, 0, 0, 0, 0 }
    if below and ln then
        -- cells of this line covered by big units of the line below
        for col = 0, 5 do
            if (below[col + 1] or 0) >= 2 then
                sizes[side(ln - 1, col) + 1] = 1
            end
        end
    end

    local args, any = {}, false
    local max = maxColumn(ln)
    for col = 0, 5 do
        local id, hp = line[col + 1][1], line[col + 1][2]
        local size = sizeOf(id)
        local fits = id ~= 0 and col < max and sizes[col + 1] == 0
        if fits and size >= 2 then
            fits = col + 1 < max and sizes[col + 2] == 0
                and not (below and ln and (below[side(ln, col) + 1] or 0) > 0)
        end
        if fits then
            sizes[col + 1] = size
            if size >= 2 then sizes[col + 2] = 1 end
            any = true
        else
            id, hp = 0, 0
        end
        args[#args + 1] = id
        args[#args + 1] = hp
    end
    return args, sizes, any
end

return M
