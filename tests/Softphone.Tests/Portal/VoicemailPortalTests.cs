/*
 * Exercises voicemail for the reception extension against a portal host. Boxes and messages are
 * listed, and playing the unread message loads WAV audio into the player and marks the message
 * read. Deleting raises VoicemailDeleted and removes the message from the list. Settings save and
 * reload, and an invalid timeout is refused. The event handlers record every count and id so the
 * test can check what was raised.
 */
using Softphone.Shared.Models.Api;
using Softphone.Shared.Services;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Tests.Portal;

public class VoicemailPortalTests
{
    private static readonly Guid ReceptionBox = Guid.Parse("88888888-0000-0000-0000-000000000100");
    private static readonly Guid PriyaMessage = Guid.Parse("99999999-0000-0000-0000-000000000001");

    [Fact]
    public async Task VoicemailListsPlaysIsMarkedReadAndDeletedAndItsSettingsSave()
    {
        await using var portal = await PortalHost.StartAsync();
        var extension = await portal.SignInExtensionAsync();
        var voicemail = portal.Get<IVoicemailService>();
        var unreadCounts = new List<int>();
        var deleted = new List<Guid>();
        // Handlers are attached before any call, so no UnreadCountChanged or VoicemailDeleted
        // event is missed.
        voicemail.UnreadCountChanged += (_, count) => unreadCounts.Add(count);
        voicemail.VoicemailDeleted += (_, id) => deleted.Add(id);

        var boxes = await voicemail.GetVoicemailBoxesForAllExtensionsAsync();
        Assert.Contains(boxes[extension], b => b.VoicemailId == ReceptionBox);
        var items = await voicemail.GetVoicemailItemsAsync(extension, ReceptionBox);
        Assert.Equal(2, items.Count);
        // Of the two messages exactly one must be unread; Assert.Single with a predicate fails
        // otherwise.
        var message = Assert.Single(items, i => !i.IsRead);
        Assert.Equal(PriyaMessage, message.Id);

        // Playing it: the audio reaches the player and the message counts as listened to.
        var player = portal.Get<MediaPlaybackService>();
        await player.LoadAsync(extension, message);
        // FakePlayer reads its url as a file path, so the playback service must pass it a local
        // file, whose bytes are checked for the RIFF header below.
        await player.PlayAsync();
        Assert.True(player.IsPlaying);
        Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(portal.Player.Loaded, 0, 4));
        Assert.True((await voicemail.GetVoicemailItemAsync(extension, PriyaMessage))!.IsRead);
        // Last() reads the most recent raise and throws if the event never fired, which fails the
        // test.
        Assert.Equal(0, unreadCounts.Last());

        await player.StopAsync();
        await voicemail.DeleteVoicemailAsync(extension, PriyaMessage);
        // Exactly one delete event is expected, carrying this message's id.
        Assert.Equal(new[] { PriyaMessage }, deleted);
        Assert.DoesNotContain(await voicemail.GetVoicemailItemsAsync(extension, ReceptionBox), i => i.Id == PriyaMessage);

        var api = portal.Get<IApiClient>();
        await api.UpdateVoicemailSettingsAsync(extension, new UpdateVoicemailSettingsRequest
        {
            NotificationEmail = "desk@example.test",
            AnswerTimeoutSeconds = 45
        });
        // Settings are read per box, while the update above was sent per extension.
        var settings = await api.GetVoicemailSettingsAsync(extension, ReceptionBox);
        Assert.Equal(("desk@example.test", 45), (settings!.NotificationEmail, settings.AnswerTimeoutSeconds));

        // A timeout the portal does not allow is refused and changes nothing.
        await Assert.ThrowsAsync<ValidationException>(() =>
            api.UpdateVoicemailSettingsAsync(extension, new UpdateVoicemailSettingsRequest { AnswerTimeoutSeconds = 2 }));
        Assert.Equal(45, (await api.GetVoicemailSettingsAsync(extension, ReceptionBox))!.AnswerTimeoutSeconds);
    }
}
