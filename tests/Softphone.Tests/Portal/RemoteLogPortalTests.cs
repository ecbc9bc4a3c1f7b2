/*
 * Checks that log lines reach the portal only while remote streaming is on. A warning logged
 * before start and a debug line below the provider's Information level are left out. The
 * information line logged during streaming arrives with its category, and an error after stop is
 * not sent.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Logging;
using Softphone.Shared.Services;

namespace Softphone.Tests.Portal;

public class RemoteLogPortalTests
{
    [Fact]
    public async Task LogLinesArriveAtThePortalWhileStreaming()
    {
        await using var portal = await PortalHost.StartAsync();
        var logger = portal.Get<ILogger<RemoteLogPortalTests>>();
        var remote = portal.Get<RemoteLogService>();

        logger.LogWarning("before streaming");
        // The returned code names the log session on the server and goes into the fetch URL below.
        var code = await remote.StartStreamingAsync();
        logger.LogInformation("Registered {Account}", "100@pbx.example.test");
        logger.LogDebug("below the remote level");
        // Flushes buffered entries so that the fetch sees them.
        await remote.FlushAsync();

        using var http = new HttpClient();
        var session = await http.GetFromJsonAsync<JsonObject>($"{portal.BaseUrl}/api/v1/logs/{code}");
        var lines = session!["entries"]!.AsArray().Select(e => (string)e!["message"]!).ToList();
        // Comparing the whole list checks both that the wanted line arrived and that the warning
        // and debug lines did not.
        Assert.Equal(new[] { "Registered 100@pbx.example.test" }, lines);
        Assert.Equal(typeof(RemoteLogPortalTests).FullName, (string)session["entries"]![0]!["category"]!);

        // Once stopped nothing more is sent.
        await remote.StopStreamingAsync();
        logger.LogError("after streaming");
        session = await http.GetFromJsonAsync<JsonObject>($"{portal.BaseUrl}/api/v1/logs/{code}");
        // Still one entry after the error was logged, so nothing was sent once streaming stopped.
        Assert.Single(session!["entries"]!.AsArray());
    }
}
