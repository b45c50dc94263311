using UnityEngine;

/// <summary>
/// Small device helpers.
/// </summary>
public class MyCommon
{
    /// <summary>
    /// The device's unique id, sent at login as "rdi".
    /// </summary>
    public static string GetDeviceID()
    {
        return SystemInfo.deviceUniqueIdentifier;
    }
}
