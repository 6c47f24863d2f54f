-- Client-side player data; for now only the play time, kept across pause and resume.
-- C# runs ClientData:GetInstance():RecordGameLength() on pause and :SetGameTime() on resume.
local M = {}
M.__index = M

local instance

function M:GetInstance()
    if not instance then
        instance = setmetatable({ gameLength = 0, startTime = os.time() }, M)
    end
    return instance
end

-- Adds the seconds played since the last start to gameLength.
function M:RecordGameLength()
    if self.startTime then
        self.gameLength = self.gameLength + (os.time() - self.startTime)
        self.startTime = nil
    end
end

-- Play time counts again from now.
function M:SetGameTime()
    self.startTime = os.time()
end

return M
