-- One line to the Unity console. CS is looked up at call time, not at load time.
return function(msg)
    CS.UnityEngine.Debug.Log('[Lua] ' .. msg)
end
