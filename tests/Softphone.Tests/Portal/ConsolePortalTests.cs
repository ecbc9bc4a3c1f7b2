/*
 * Drives the operator console view model against a portal host. After a user sign-in it chooses a
 * phone system, loads extension tiles and waits for the live feed to connect. It then checks that
 * a posted call event turns a lamp, that pickup, transfer and dial move lamps, and that directory
 * search and dial input are checked. Until polls a condition because lamp changes arrive
 * asynchronously from the feed.
 */
using Softphone.Shared.Services.Auth;
using Softphone.Shared.Services.OperatorConsole;
using Softphone.Shared.ViewModels.OperatorConsole;

namespace Softphone.Tests.Portal;

public class ConsolePortalTests
{
    [Fact]
    public async Task TilesLoadALampFollowsTheLiveFeedAndActionsAndDialsReachThePortal()
    {
        await using var portal = await PortalHost.StartAsync();
        await portal.Get<IUserAuthService>().SignInAsync();
        var console = portal.Get<ConsoleViewModel>();
        // ChoosePhoneSystemAsync picks from the systems the API lists; the test assumes it returns
        // one and passes its Id to StartAsync.
        var chosen = await console.ChoosePhoneSystemAsync(await portal.Get<IConsoleApiClient>().GetPhoneSystemsAsync());
        await console.StartAsync(chosen!.Id);

        // Looks the tile up afresh on every call; Single throws if the number is missing or
        // appears on more than one tile.
        ConsoleTileViewModel Tile(string number) => console.Groups.SelectMany(g => g).Single(t => t.ExtensionNumber == number);
        Assert.Equal(4, console.Groups.Sum(g => g.Count));
        Assert.Equal(ConsoleLamp.Idle, Tile("101").Lamp);
        Assert.Equal(ConsoleLamp.Offline, Tile("103").Lamp);
        Assert.True(console.CanPickup && console.CanTransfer && console.CanOriginate);
        // Waiting for IsConnected before posting keeps the event from being sent before the feed
        // is listening.
        await Until(() => console.IsConnected);

        // The phone system reports a caller ringing Alice: the live feed turns her lamp.
        await portal.PostCallEventAsync(new
        {
            systemCallId = Guid.NewGuid(), phoneSystemId = PortalHost.HeadOffice, eventType = "CallRinging",
            direction = "Inbound", extensionNumber = "101", callerNumber = "07700900123", calledNumber = "101"
        });
        // Polled rather than asserted at once, because the lamp changes only when the feed
        // delivers the posted event.
        await Until(() => Tile("101").Lamp == ConsoleLamp.Ringing);
        Assert.Equal("Priya Patel", Tile("101").PeerLabel);

        // Answered at reception, then handed to Bob.
        await console.PickupAsync(Tile("101"));
        Assert.Null(console.ErrorMessage);
        // After pickup, reception (100) is busy and the ringing tile returns to idle. The transfer
        // below then frees reception and sets 102 ringing.
        Assert.Equal((ConsoleLamp.Busy, ConsoleLamp.Idle), (Tile("100").Lamp, Tile("101").Lamp));
        await console.TransferAsync(Tile("100"), "102");
        Assert.Equal((ConsoleLamp.Idle, ConsoleLamp.Ringing), (Tile("100").Lamp, Tile("102").Lamp));

        // A directory search result is dialled from reception.
        await console.SearchDirectoryAsync("alice");
        var alice = Assert.Single(console.DirectoryResults);
        await console.DialAsync(alice.Destination);
        Assert.Equal("Calling Alice Smith.", console.StatusMessage);
        Assert.Equal(ConsoleLamp.Ringing, Tile("101").Lamp);

        // An empty search clears the results; a number that cannot be dialled is refused.
        await console.SearchDirectoryAsync("  ");
        Assert.Empty(console.DirectoryResults);
        await console.DialAsync("abc");
        Assert.Equal("That is not a number that can be dialled.", console.ErrorMessage);
    }

    /// <summary>
    /// Polls every 50 ms for up to 10 seconds. Once the deadline passes, Assert.True fails with the
    /// timeout message instead of looping forever. The method is internal so other portal tests in
    /// the assembly can use it.
    /// </summary>
    internal static async Task Until(Func<bool> condition)
    {
        var deadline = DateTime.UtcNow.AddSeconds(10);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < deadline, "timed out waiting");
            await Task.Delay(50);
        }
    }
}
