/*
 * Holds the fixed OAuth client settings for the desktop client and derives its allowed redirect
 * URIs: the custom callback scheme first, then one loopback callback per listed port, plus a
 * single logout callback.
 */
#nullable disable

namespace DataModels.ApiModels.SoftPhone;

public static class BeaconDesktopOAuth
{
    public const string ClientId = "beacon-desktop";
    public const string DisplayName = "Beacon Desktop";

    public const string CallbackScheme = "beacon://oauth/callback";
    public const string LogoutCallbackScheme = "beacon://oauth/logout";

    public const string Scopes = "openid email profile roles offline_access";

    public static readonly int[] LoopbackPorts = [51847, 51848, 51849, 51850];

    public static string LoopbackRedirectUri(int port) => $"http://127.0.0.1:{port}/callback";

    public static IEnumerable<string> AllRedirectUris()
    {
        yield return CallbackScheme;

        foreach (var port in LoopbackPorts)
            yield return LoopbackRedirectUri(port);
    }

    public static IEnumerable<string> AllPostLogoutRedirectUris()
    {
        yield return LogoutCallbackScheme;
    }
}
