using System.Collections.Generic;

/// <summary>
/// The client's settings: string values by key, such as the asset paths of the default button
/// sounds and the app and resource versions. An unknown key gives null.
/// </summary>
public class ClientSetting
{
    private static ClientSetting _instance;

    public static ClientSetting Instance
    {
        get { return _instance ?? (_instance = new ClientSetting()); }
    }

    private readonly Dictionary<string, string> _values = new Dictionary<string, string>
    {
        { "SOUND_DEFAULT_BTNCLICK", "UISound/ui_select_button_01" },
        { "SOUND_DEFAULT_BTNCANCEL", "UISound/ui_cancel_button_01" },
        { "APP_VERSION", "1.0.0" },
        { "RES_VERSION", "1.0.0" },
    };

    public string GetStringValue(string key)
    {
        _values.TryGetValue(key, out var value);
        return value;
    }
}
