/*
 * Checks that screenshot mode, switched on by the SCREENSHOT_MODE environment variable, fills the
 * shared host with demo accounts and with call history tied to the first account, and that a
 * second run adds nothing more. Each test gets a fresh SharedHost, and Dispose clears the variable
 * so it cannot leak into later tests.
 */
using Softphone.Mobile.Core.Services;
using Softphone.Shared.Services.Interfaces;
using Softphone.Tests.Shared;

namespace Softphone.Tests.MobileCore;

[Collection(DeviceCollection.Name)]
public sealed class ScreenshotModeServiceTests : IDisposable
{
    private readonly SharedHost _host = new();

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("SCREENSHOT_MODE", null);
        _host.Dispose();
    }

    private ScreenshotModeService NewService() =>
        new(_host.Get<ICallStateService>(), _host.Get<ISipAccountService>());

    [Fact]
    public async Task ScreenshotModeFillsDemoAccountsAndHistoryOnce()
    {
        Environment.SetEnvironmentVariable("SCREENSHOT_MODE", "1");

        // History is read between the two runs so the second run's effect can be measured against
        // it.
        await NewService().InitializeScreenshotModeAsync();
        var history = await _host.Get<ICallStateService>().GetCallHistoryAsync();
        await NewService().InitializeScreenshotModeAsync();

        var accounts = await _host.Get<ISipAccountService>().GetAccountsAsync();
        // Exactly three names after two runs shows the second run added no accounts.
        Assert.Equal(["Work - Main Line", "Personal Mobile", "Office Extension 1001"], accounts.Select(a => a.AccountName));
        Assert.NotEmpty(history);
        Assert.Equal(history.Count, (await _host.Get<ICallStateService>().GetCallHistoryAsync()).Count);
        Assert.All(history, r => Assert.Equal(accounts[0].Id, r.AccountId));
        Assert.Contains(history, r => r.IsMissed);
    }

    [Fact]
    public async Task OutsideScreenshotModeNothingIsAdded()
    {
        // With SCREENSHOT_MODE unset, the call leaves the account store empty.
        await NewService().InitializeScreenshotModeAsync();

        Assert.Empty(await _host.Get<ISipAccountService>().GetAccountsAsync());
    }
}
