using System;
using UnityEngine;

/// <summary>
/// Opens the page that joins the game's QQ group. The link is a setting (QQ_GROUP_URL).
/// </summary>
public class AddQQTool
{
    public static string GroupUrl = Environment.GetEnvironmentVariable("QQ_GROUP_URL") ?? "http://localhost/qq-group";

    public static void joinQQGroup()
    {
        Application.OpenURL(GroupUrl);
    }
}
