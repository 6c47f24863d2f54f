-- Entry of the Lua side. C# sets package.path to <output>/lua/?.lua and runs require 'Main' once;
-- it then reads the globals below (CSharpProxy.* through LuaHelper.GetInPath, the others in
-- strings run by Game.OnApplicationPause).
Enum = require 'Enum'
WindEvent = require 'WindEvent'
ClientData = require 'ClientData'

CSharpProxy = {
    DataProxy = require 'Proxy.DataProxy',
    BattleProxy = require 'Proxy.BattleProxy',
}

Main = {}

-- Run by GameLaunch when the boot scene starts.
function Main.Launch()
    require 'Log'('Lua side up: ' .. _VERSION)
end

-- The player's graphics quality (1 = low), from the settings: kept in PlayerPrefs "Quality", which
-- the battle scene reads when it starts, and raised to C# as "EVENT_QUALITY" for what is showing.
function Main.SetQuality(quality)
    CS.UnityEngine.PlayerPrefs.SetInt('Quality', quality)
    CS.XLuaMessenger.Broadcast('EVENT_QUALITY', quality)
end
