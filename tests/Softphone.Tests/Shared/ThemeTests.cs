/*
 * Tests ThemeService applying a theme loaded from JSON to the application resources and resetting
 * to the configured one. Theme changes write into Application.Current.Resources, so the test first
 * installs an inline dispatcher and a bare Application. A partial partner theme overrides Primary
 * and CallRed, and other colours keep their values. The change event reports the new theme, reset
 * restores the configured Primary and id, and a missing file loads as null.
 */
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Softphone.Shared.Services;
using AppTheme = Softphone.Shared.Models.AppTheme;

namespace Softphone.Tests.Shared;

/// <summary>
/// Tests in one xUnit collection do not run in parallel, which keeps this static Application state
/// from being shared concurrently.
/// </summary>
[Collection("MauiApplication")]
public class ThemeTests
{
    [Fact]
    public async Task PartnerThemeSwitchesTheAppColoursAndResetRestoresTheConfiguredOne()
    {
        // Installed before the Application is created, so dispatched resource updates run at once
        // on this thread.
        DispatcherProvider.SetCurrent(new InlineDispatcherProvider());
        Application.Current = new Application();
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["Theme:Id"] = "brand", ["Theme:Primary"] = "#112233" })
            .Build();
        var themes = new ThemeService(configuration);
        var file = Path.Combine(Path.GetTempPath(), $"theme-{Guid.NewGuid():N}.json");
        await File.WriteAllTextAsync(file, JsonSerializer.Serialize(new { id = "partner", primary = "#AA0000", callRed = "#00AA00" }));
        AppTheme? changed = null;
        themes.ThemeChanged += (_, t) => changed = t;

        var partner = await themes.LoadThemeFromFileAsync(file);
        themes.ApplyTheme(partner!);
        var resources = Application.Current.Resources;
        Assert.Equal(Color.FromArgb("#AA0000"), resources["Primary"]);
        // A colour in the file also yields its brush resource.
        Assert.Equal(Color.FromArgb("#00AA00"), ((SolidColorBrush)resources["CallRedBrush"]).Color);
        // CallGreen is absent from the file, so it keeps the value the test expects by default.
        Assert.Equal(Color.FromArgb("#10B981"), resources["CallGreen"]);
        Assert.Equal("partner", changed?.Id);

        themes.ResetToDefault();
        Assert.Equal(Color.FromArgb("#112233"), resources["Primary"]);
        Assert.Equal("brand", themes.CurrentTheme.Id);
        Assert.Null(await themes.LoadThemeFromFileAsync(file + ".missing"));
        File.Delete(file);
    }

    /// <summary>Runs dispatched work at once on the calling thread (there is no UI thread here).</summary>
    private sealed class InlineDispatcherProvider : IDispatcherProvider, IDispatcher
    {
        public IDispatcher? GetForCurrentThread() => this;
        public bool IsDispatchRequired => false;
        public bool Dispatch(Action action) { action(); return true; }
        public bool DispatchDelayed(TimeSpan delay, Action action) { action(); return true; }
        /// <summary>
        /// Timers are not supported, so any use of one fails the test.
        /// </summary>
        public IDispatcherTimer CreateTimer() => throw new NotSupportedException();
    }
}
