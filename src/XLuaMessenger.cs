using System;
using System.Collections.Generic;

/// <summary>
/// Events by name between Lua and C#: C# listens with AddListener, and Lua raises an event with
/// CS.XLuaMessenger.Broadcast(name, arg), e.g. "EVENT_QUALITY" with the new quality level
/// (1 = low) when the player changes it.
/// </summary>
public static class XLuaMessenger
{
    private static readonly Dictionary<string, Delegate> _events = new Dictionary<string, Delegate>();

    public static void AddListener(string eventType, Delegate handler)
    {
        _events.TryGetValue(eventType, out var listeners);
        _events[eventType] = Delegate.Combine(listeners, handler);
    }

    public static void RemoveListener(string eventType, Delegate handler)
    {
        if (!_events.TryGetValue(eventType, out var listeners)) return;

        listeners = Delegate.Remove(listeners, handler);
        if (listeners == null)
            _events.Remove(eventType);
        else
            _events[eventType] = listeners;
    }

    /// <summary>
    /// Calls every listener of the event, each an Action&lt;int&gt;.
    /// </summary>
    public static void Broadcast(string eventType, int arg)
    {
        if (_events.TryGetValue(eventType, out var listeners))
            ((Action<int>)listeners)(arg);
    }
}
