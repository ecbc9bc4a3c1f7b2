/*
 * Checks the push token store: saving tokens and clearing them together with their last-synced
 * marks, ignoring blank tokens, and building the push-info header from the current platform's
 * tokens. xUnit makes a new class instance for each test, so each test has its own
 * InMemoryStorage. NewManager hands that storage to every manager it creates, so all managers
 * within one test share stored values. Tests that depend on the platform install a device for
 * their own duration, which is why the class joins the device collection.
 */
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Maui.Devices;
using Softphone.Mobile.Core.Services;
using Softphone.Tests.Shared;

namespace Softphone.Tests.MobileCore;

[Collection(DeviceCollection.Name)]
public class PushTokenManagerTests
{
    private readonly InMemoryStorage _storage = new();
    private IPushTokenManager NewManager() => new PushTokenManager(_storage, NullLogger<PushTokenManager>.Instance);

    [Fact]
    public async Task StoresTokensAndClearsThemWithTheirSyncedMarks()
    {
        var manager = NewManager();
        // The token and its synced mark are set by separate calls, and ClearAllTokensAsync below
        // clears both.
        await manager.UpdateVoipTokenAsync("voip-1");
        await manager.SetLastSyncedVoipTokenAsync("voip-1");

        Assert.Equal("voip-1", await manager.GetVoipTokenAsync());
        Assert.True(await manager.HasTokensAsync());

        await manager.ClearAllTokensAsync();
        Assert.False(await manager.HasTokensAsync());
        // Clearing removes the synced mark as well as the token.
        Assert.Null(await manager.GetLastSyncedVoipTokenAsync());
    }

    [Theory]
    [InlineData("")]
    [InlineData("   ")]
    public async Task BlankTokenDoesNotReplaceTheStoredOne(string blank)
    {
        var manager = NewManager();
        await manager.UpdateFcmTokenAsync("fcm-1");
        // Empty and whitespace-only values both count as blank, so the earlier fcm-1 stays in
        // place.
        await manager.UpdateFcmTokenAsync(blank);
        // A blank synced mark is not stored either, so the mark is still null afterwards.
        await manager.SetLastSyncedApnsTokenAsync(blank);

        Assert.Equal("fcm-1", await manager.GetFcmTokenAsync());
        Assert.Null(await manager.GetLastSyncedApnsTokenAsync());
    }

    [Fact]
    public async Task PushInfoHeaderIsBase64JsonOfTheDevicesTokens()
    {
        using var device = new DeviceStandIn(DevicePlatform.iOS);
        var manager = NewManager();
        await manager.UpdateVoipTokenAsync("voip-1");
        await manager.UpdateApnsTokenAsync("apns-1");

        var header = await manager.GetPushInfoHeaderValueAsync();

        // The header is Base64 over UTF-8 JSON, decoded here in reverse order.
        var json = JsonDocument.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(header!))).RootElement;
        Assert.Equal("ios", json.GetProperty("platform").GetString());
        Assert.Equal("voip-1", json.GetProperty("voipToken").GetString());
        Assert.Equal("apns-1", json.GetProperty("apnsToken").GetString());
        // No FCM token was set, and the JSON then has no fcmToken property at all.
        Assert.False(json.TryGetProperty("fcmToken", out _));
        // The device id is made once and then kept.
        Assert.Equal(await _storage.GetSecureAsync("device_unique_id"), json.GetProperty("deviceId").GetString());
    }

    [Theory]
    [InlineData("iOS")]
    [InlineData("Android")]
    [InlineData("WinUI")]
    public async Task NoPushInfoHeaderWithoutThePlatformsToken(string platform)
    {
        // DevicePlatform.Create builds the platform from its name, so the cases run as iOS,
        // Android and WinUI.
        using var device = new DeviceStandIn(DevicePlatform.Create(platform));
        var manager = NewManager();
        // An APNs token alone is not enough on iOS, and an FCM token is wanted only on Android.
        await manager.UpdateApnsTokenAsync("apns-1");
        // Traced per case: Android gets only an APNs token; iOS gets APNs and FCM tokens but no
        // VoIP token; WinUI gets both as well. None of the three yields a header.
        if (platform != "Android")
            await manager.UpdateFcmTokenAsync("fcm-1");

        Assert.Null(await manager.GetPushInfoHeaderValueAsync());
    }
}
