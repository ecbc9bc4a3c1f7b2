using System.Net.Http;
using Softphone.Shared.Services;

namespace Softphone.Tests.Desktop;

[Collection(DesktopProgramCollection.Name)]
public class ProgramStartTests(DesktopProgram program)
{
    [Fact]
    public async Task TheProgramStartsAndItsControlServerAnswers()
    {
        Assert.NotNull(program.Application);
        using var http = new HttpClient();
        Assert.Contains("ok", await http.GetStringAsync($"http://127.0.0.1:{DesktopProgram.ControlPort}/health"));
        http.DefaultRequestHeaders.Add("X-Softphone-Api-Key", DesktopProgram.ControlKey);
        Assert.Contains("\"registered\":false", await http.GetStringAsync($"http://127.0.0.1:{DesktopProgram.ControlPort}/status"));
    }
}
