/*
 * Runs call history against a portal host. A sync pulls the signed-in extension's calls into local
 * storage, and the detail and transcript come from the history API. The recording URL downloads a
 * WAV file, and a call belonging to another extension yields null.
 */
using Softphone.Shared.Services;
using Softphone.Shared.Services.Interfaces;
using Softphone.Shared.ViewModels;

namespace Softphone.Tests.Portal;

public class CallHistoryPortalTests
{
    private static readonly Guid PriyaCall = Guid.Parse("77777777-0000-0000-0000-000000000001");
    private static readonly Guid OtherExtensionsCall = Guid.Parse("77777777-0000-0000-0000-000000000004");

    [Fact]
    public async Task HistorySyncsAndItsDetailShowsTranscriptAndRecording()
    {
        await using var portal = await PortalHost.StartAsync();
        var extension = await portal.SignInExtensionAsync();

        var sync = await portal.Get<ISyncService>().SyncCallHistoryAsync();
        Assert.True(sync.Success, sync.ErrorMessage);
        var history = await portal.Get<ICallStateService>().GetCallHistoryAsync();
        Assert.Equal(3, history.Count);
        Assert.Contains(history, c => c.Id == PriyaCall && c.FromName == "Priya Patel");

        var api = portal.Get<ICallHistoryApiService>();
        var detail = await api.GetCallDetailAsync(PriyaCall, extension);
        Assert.False(string.IsNullOrEmpty(detail!.TranscriptSummary));

        // The view model is built over the same API instance, and LoadAsync reports problems
        // through HasError, which must stay false here.
        var transcript = new CallTranscriptViewModel(api);
        await transcript.LoadAsync(PriyaCall, extension);
        Assert.False(transcript.HasError);
        Assert.Equal("Language: en-GB", transcript.LanguageText);
        Assert.Contains("Thursday", transcript.FullTranscriptText);
        Assert.NotEmpty(transcript.Transcript!.Segments);

        var recordingUrl = await api.GetRecordingUrlAsync(PriyaCall, extension);
        using var http = new HttpClient();
        var wav = await http.GetByteArrayAsync(recordingUrl);
        // A WAV file begins with the four ASCII bytes RIFF, so reading them shows the body is
        // audio rather than an error page.
        Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(wav, 0, 4));

        // Another extension's call is not this one's to read.
        Assert.Null(await api.GetCallDetailAsync(OtherExtensionsCall, extension));
    }
}
