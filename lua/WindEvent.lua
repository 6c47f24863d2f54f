-- A plain event bus: listeners per event id.
local M = { listeners = {} }

function M:AddListener(eventId, fn)
    local list = self.listeners[eventId]
    if not list then
        list = {}
        self.listeners[eventId] = list
    end
    list[#list + 1] = fn
end

function M:RemoveListener(eventId, fn)
    local list = self.listeners[eventId]
    if not list then return end
    for i = #list, 1, -1 do
        if list[i] == fn then table.remove(list, i) end
    end
end

function M:Broadcast(eventId, ...)
    local list = self.listeners[eventId]
    if not list then return end
    -- Call a copy, so a listener may add or remove listeners.
    local copy = table.move(list, 1, #list, 1, {})
    for _, fn in ipairs(copy) do
        fn(...)
    end
end

return M
