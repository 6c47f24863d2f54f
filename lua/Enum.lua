-- Ids shared by the scripts.
local M = {}

-- Event ids for WindEvent.
M.WindEvent = {
    UpdateLlandudnoCircle = 1, -- broadcast by C# when the app resumes
}

return M
