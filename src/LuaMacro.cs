using System;

/// <summary>
/// Settings shared with the Lua side. ServerUrl is the base address of the statistics server,
/// a setting (SERVER_URL).
/// </summary>
public static class LuaMacro
{
    public static string ServerUrl = Environment.GetEnvironmentVariable("SERVER_URL") ?? "http://localhost/stat";
}
