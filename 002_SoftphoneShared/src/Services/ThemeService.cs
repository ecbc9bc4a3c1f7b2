/*
 * Loads a default theme from the "Theme" configuration section, or falls back to a built-in one,
 * and applies a theme by writing its hex color strings into the running MAUI application's
 * resource dictionary as Color and SolidColorBrush entries, then raising ThemeChanged. Themes can
 * also be read from and saved to JSON files in the app data "themes" folder. A file name of the
 * form partner_{id}.json links SaveThemeAsync and LoadPartnerThemeAsync. The loaders return null
 * on a missing file or an error instead of throwing, and loading never applies a theme by itself.
 * ApplyTheme and SaveThemeAsync log failures and rethrow them.
 */
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;
using Softphone.Shared.Models;
using AppTheme = Softphone.Shared.Models.AppTheme;

namespace Softphone.Shared.Services;

/// <summary>
/// Service for managing application theming and branding
/// Supports dynamic theme loading and partner customization
/// </summary>
public class ThemeService
{
    /// <summary>
    /// Read only by LoadDefaultTheme, both at construction and on each ResetToDefault.
    /// </summary>
    private readonly IConfiguration _configuration;
    private readonly ILogger<ThemeService>? _logger;
    /// <summary>
    /// Set by the constructor without touching resources, so until ApplyTheme runs, CurrentTheme
    /// can differ from what the UI shows.
    /// </summary>
    private AppTheme _currentTheme;

    /// <summary>
    /// Event raised when theme changes
    /// </summary>
    public event EventHandler<AppTheme>? ThemeChanged;

    /// <summary>
    /// Currently active theme
    /// </summary>
    public AppTheme CurrentTheme => _currentTheme;

    /// <summary>
    /// Creates a new ThemeService instance
    /// </summary>
    /// <param name="configuration">Application configuration</param>
    /// <param name="logger">Logger instance</param>
    public ThemeService(IConfiguration configuration, ILogger<ThemeService>? logger = null)
    {
        _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        // Assigned before LoadDefaultTheme runs so that its log messages are written.
        _logger = logger;
        // Only records the theme; resources are not updated and ThemeChanged is not raised here.
        _currentTheme = LoadDefaultTheme();
    }

    /// <summary>
    /// Applies a theme to the application
    /// </summary>
    public void ApplyTheme(AppTheme theme)
    {
        if (theme == null)
        {
            throw new ArgumentNullException(nameof(theme));
        }

        // Stored before the resource check, so CurrentTheme changes even when the early return
        // below skips applying the theme and raising the event.
        _currentTheme = theme;
        _logger?.LogInformation("Applying theme: {ThemeName} (ID: {ThemeId})", theme.Name, theme.Id);

        try
        {
            // Get application resources
            var resources = Microsoft.Maui.Controls.Application.Current?.Resources;
            // Application.Current can be null, for example before the app object exists; the
            // method then returns quietly.
            if (resources is null)
            {
                _logger?.LogWarning("Application resources not available, theme not applied");
                return;
            }

            // Update color resources
            UpdateColorResource(resources, "Primary", theme.Primary);
            // Each update catches its own failure, so one bad hex string skips only that key and
            // the remaining keys are still written.
            UpdateColorResource(resources, "PrimaryDark", theme.PrimaryDark);
            UpdateColorResource(resources, "PrimaryLight", theme.PrimaryLight);
            UpdateColorResource(resources, "PrimarySubtle", theme.PrimarySubtle);
            UpdateColorResource(resources, "PrimaryHover", theme.PrimaryHover);

            UpdateColorResource(resources, "Secondary", theme.Secondary);
            UpdateColorResource(resources, "SecondaryLight", theme.SecondaryLight);

            UpdateColorResource(resources, "Tertiary", theme.Tertiary);
            UpdateColorResource(resources, "TertiaryLight", theme.TertiaryLight);

            UpdateColorResource(resources, "Success", theme.Success);
            UpdateColorResource(resources, "Warning", theme.Warning);
            UpdateColorResource(resources, "Error", theme.Error);
            UpdateColorResource(resources, "Info", theme.Info);

            UpdateColorResource(resources, "CallGreen", theme.CallGreen);
            UpdateColorResource(resources, "CallRed", theme.CallRed);
            UpdateColorResource(resources, "CallOrange", theme.CallOrange);

            UpdateColorResource(resources, "Surface", theme.Surface);
            UpdateColorResource(resources, "SurfaceVariant", theme.SurfaceVariant);
            UpdateColorResource(resources, "Background", theme.Background);

            UpdateColorResource(resources, "TextPrimary", theme.TextPrimary);
            UpdateColorResource(resources, "TextSecondary", theme.TextSecondary);
            UpdateColorResource(resources, "TextTertiary", theme.TextTertiary);
            UpdateColorResource(resources, "TextOnPrimary", theme.TextOnPrimary);

            UpdateColorResource(resources, "BorderLight", theme.BorderLight);
            UpdateColorResource(resources, "BorderMedium", theme.BorderMedium);
            UpdateColorResource(resources, "BorderDark", theme.BorderDark);

            // Update brush resources (for direct control usage)
            UpdateBrushResource(resources, "PrimaryBrush", theme.Primary);
            // Brushes are made from the same strings as the colors, but only these ten keys get a
            // brush variant.
            UpdateBrushResource(resources, "SecondaryBrush", theme.Secondary);
            UpdateBrushResource(resources, "TertiaryBrush", theme.Tertiary);
            UpdateBrushResource(resources, "SuccessBrush", theme.Success);
            UpdateBrushResource(resources, "ErrorBrush", theme.Error);
            UpdateBrushResource(resources, "WarningBrush", theme.Warning);
            UpdateBrushResource(resources, "InfoBrush", theme.Info);
            UpdateBrushResource(resources, "CallGreenBrush", theme.CallGreen);
            UpdateBrushResource(resources, "CallRedBrush", theme.CallRed);
            UpdateBrushResource(resources, "CallOrangeBrush", theme.CallOrange);

            _logger?.LogInformation("Theme applied successfully");
            // Raised only after every resource write and only when resources existed. Handlers run
            // synchronously, and an exception from one is caught below, logged, and rethrown.
            ThemeChanged?.Invoke(this, theme);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to apply theme");
            throw;
        }
    }

    /// <summary>
    /// Loads a theme from a JSON file
    /// </summary>
    public async Task<AppTheme?> LoadThemeFromFileAsync(string filePath)
    {
        try
        {
            // A missing file gives the same null result as unreadable or invalid JSON; only the
            // log tells them apart.
            if (!File.Exists(filePath))
            {
                _logger?.LogWarning("Theme file not found: {FilePath}", filePath);
                return null;
            }

            var json = await File.ReadAllTextAsync(filePath);
            // Case-insensitive matching lets "primary" bind to Primary. Malformed JSON throws and
            // is caught below; the JSON literal null yields a null theme.
            var theme = JsonSerializer.Deserialize<AppTheme>(json, new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            });

            _logger?.LogInformation("Loaded theme from file: {FilePath}", filePath);
            return theme;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to load theme from file: {FilePath}", filePath);
            return null;
        }
    }

    /// <summary>
    /// Loads a partner-specific theme
    /// </summary>
    public async Task<AppTheme?> LoadPartnerThemeAsync(Guid partnerId)
    {
        try
        {
            // Despite the variable name, this is the full file path; the Guid interpolates in its
            // hyphenated form, giving partner_xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx.json.
            var themesFolder = Path.Combine(
                FileSystem.AppDataDirectory,
                "themes",
                $"partner_{partnerId}.json"
            );

            // LoadThemeFromFileAsync checks existence again; this check only separates the "no
            // custom theme" case for its own log message.
            if (File.Exists(themesFolder))
            {
                return await LoadThemeFromFileAsync(themesFolder);
            }

            _logger?.LogInformation("No custom theme found for partner {PartnerId}, using default", partnerId);
            return null;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to load partner theme for {PartnerId}", partnerId);
            return null;
        }
    }

    /// <summary>
    /// Saves a theme to a JSON file
    /// </summary>
    public async Task SaveThemeAsync(AppTheme theme, string? fileName = null)
    {
        try
        {
            var themesFolder = Path.Combine(FileSystem.AppDataDirectory, "themes");
            // Has no effect if the folder already exists, so saving repeatedly is fine.
            Directory.CreateDirectory(themesFolder);

            // Used only when the caller passes no name. A theme with PartnerId gets the same name
            // LoadPartnerThemeAsync looks for; otherwise the Id is used, so Id "default" becomes
            // default.json.
            fileName ??= theme.PartnerId.HasValue
                ? $"partner_{theme.PartnerId.Value}.json"
                : $"{theme.Id}.json";

            var filePath = Path.Combine(themesFolder, fileName);
            // Default naming keeps PascalCase property names, which the case-insensitive loader
            // reads back.
            var json = JsonSerializer.Serialize(theme, new JsonSerializerOptions
            {
                WriteIndented = true
            });

            await File.WriteAllTextAsync(filePath, json);
            _logger?.LogInformation("Saved theme to: {FilePath}", filePath);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to save theme");
            // Unlike the loaders, save failures reach the caller.
            throw;
        }
    }

    /// <summary>
    /// Resets to the default theme
    /// </summary>
    public void ResetToDefault()
    {
        // Reads configuration again instead of reusing a stored theme, then goes through the full
        // ApplyTheme path, including its exceptions and the event.
        var defaultTheme = LoadDefaultTheme();
        ApplyTheme(defaultTheme);
    }

    /// <summary>
    /// Loads the default theme from configuration
    /// </summary>
    private AppTheme LoadDefaultTheme()
    {
        // Returns null when the section is absent. Binding sets only the keys that are present, so
        // the other properties keep AppTheme's own defaults.
        var theme = _configuration.GetSection("Theme").Get<AppTheme>();

        if (theme is not null)
        {
            _logger?.LogInformation("Loaded theme from configuration");
            return theme;
        }

        _logger?.LogInformation("Using built-in default theme");
        // Only Id and Name are set; every color comes from AppTheme's property initializers.
        return new AppTheme
        {
            Id = "default",
            Name = "Beacon Default"
        };
    }

    /// <summary>
    /// Updates a color resource in the application
    /// </summary>
    private void UpdateColorResource(Microsoft.Maui.Controls.ResourceDictionary resources, string key, string hexColor)
    {
        try
        {
            // Accepts hex strings such as "#512BD4"; if parsing throws, the exception is caught
            // below.
            var color = Microsoft.Maui.Graphics.Color.FromArgb(hexColor);
            // ResourceDictionary.Add throws on an existing key, so the check decides between
            // replacing and inserting.
            if (resources.ContainsKey(key))
            {
                resources[key] = color;
            }
            else
            {
                resources.Add(key, color);
            }
        }
        catch (Exception ex)
        {
            // Logged only as a warning so that ApplyTheme keeps going with the remaining keys.
            _logger?.LogWarning(ex, "Failed to update color resource: {Key} = {Value}", key, hexColor);
        }
    }

    /// <summary>
    /// Updates a brush resource in the application
    /// </summary>
    private void UpdateBrushResource(Microsoft.Maui.Controls.ResourceDictionary resources, string key, string hexColor)
    {
        try
        {
            // Creates a new brush on each apply instead of changing the one already stored under
            // the key.
            var brush = new Microsoft.Maui.Controls.SolidColorBrush(
                Microsoft.Maui.Graphics.Color.FromArgb(hexColor)
            );

            if (resources.ContainsKey(key))
            {
                resources[key] = brush;
            }
            else
            {
                resources.Add(key, brush);
            }
        }
        catch (Exception ex)
        {
            // Same handling as for colors: a failure here skips only this brush.
            _logger?.LogWarning(ex, "Failed to update brush resource: {Key} = {Value}", key, hexColor);
        }
    }
}
