// Stand-in for SteamManager (the Steamworks.NET sample script that starts Steam): Steam is not available here, so it never initializes.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    /// <summary>
    /// Calls Init on every read; SteamManager returns a flag cached at startup.
    /// </summary>
    public static bool Initialized => Steamworks.SteamAPI.Init();
}
