/*
 * Fills the app with sample SIP accounts and call history when a screenshot-mode switch is found.
 * IsScreenshotMode checks an environment variable, then the command line, then a marker file in
 * the temp folder. InitializeScreenshotModeAsync runs the account step before the history step,
 * because every history record points at the first account the account service returns. Each step
 * backs off when matching data already exists, so a second run adds no duplicates. Any exception
 * is logged and not passed to the caller.
 */
using Softphone.Shared.Models;
using Softphone.Shared.Services.Interfaces;
using DataModels.ApiModels.SoftPhone;
using DataModels.Enums;
using CallDirection = DataModels.ApiModels.SoftPhone.CallDirection;
using Microsoft.Extensions.Logging;

namespace Softphone.Mobile.Core.Services;

/// <summary>
/// Service for managing screenshot/demo mode for App Store submissions and marketing
/// Automatically populates demo data when --screenshot-mode flag is detected
/// </summary>
public class ScreenshotModeService
{
    private readonly ICallStateService _callStateService;
    private readonly ISipAccountService _sipAccountService;
    /// <summary>
    /// Optional: every log call uses the null-conditional operator, so a null logger just means no
    /// logging.
    /// </summary>
    private readonly ILogger<ScreenshotModeService>? _logger;

    public ScreenshotModeService(
        ICallStateService callStateService,
        ISipAccountService sipAccountService,
        ILogger<ScreenshotModeService>? logger = null)
    {
        _callStateService = callStateService;
        _sipAccountService = sipAccountService;
        _logger = logger;
    }

    /// <summary>
    /// Check if the app is running in screenshot mode
    /// Detects --screenshot-mode via environment variable, command line args, or a marker file
    /// </summary>
    public static bool IsScreenshotMode
    {
        // Evaluated afresh on every read, since the getter caches nothing. The three checks stop
        // at the first match.
        get
        {
            // Check environment variable (for iOS/Android automated screenshots)
            var envVar = Environment.GetEnvironmentVariable("SCREENSHOT_MODE");
            // Only the exact value "1" switches the mode on; "true" or "yes" do not.
            if (!string.IsNullOrEmpty(envVar) && envVar == "1")
                return true;

            // Check command line args (for desktop testing)
            var args = Environment.GetCommandLineArgs();
            // Matched case-insensitively, so --Screenshot-Mode also counts. GetCommandLineArgs
            // puts the executable path first, and that entry does not match.
            if (args.Any(a => a.Equals("--screenshot-mode", StringComparison.OrdinalIgnoreCase)))
                return true;

            // Check for a marker file
            try
            {
                var markerFile = Path.Combine(Path.GetTempPath(), ".screenshot_mode");
                // Only the presence of the file matters, not its contents. Any exception from the
                // file-system lookup falls through to false.
                if (File.Exists(markerFile))
                    return true;
            }
            catch
            {
                // Ignore file system errors
            }

            return false;
        }
    }

    /// <summary>
    /// Initialize screenshot mode by populating demo data
    /// </summary>
    public async Task InitializeScreenshotModeAsync()
    {
        // Returns early when the mode is off, so normal runs never touch account or history data.
        if (!IsScreenshotMode)
        {
            _logger?.LogInformation("[ScreenshotMode] Not in screenshot mode, skipping initialization");
            return;
        }

        _logger?.LogInformation("[ScreenshotMode] Screenshot mode detected! Populating demo data...");

        // Accounts come first because the history step reads them back and exits with a warning
        // when none exist. If the account step throws, the history step is skipped, and the catch
        // keeps the error from reaching the caller.
        try
        {
            // Populate demo accounts
            await CreateDemoAccountsAsync();

            // Populate demo call history
            await CreateDemoCallHistoryAsync();

            _logger?.LogInformation("[ScreenshotMode] Demo data populated successfully");
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "[ScreenshotMode] Error populating demo data");
        }
    }

    /// <summary>
    /// Create demo SIP accounts for screenshot
    /// </summary>
    private async Task CreateDemoAccountsAsync()
    {
        _logger?.LogInformation("[ScreenshotMode] Creating demo accounts...");

        // Check if accounts already exist
        var existingAccounts = await _sipAccountService.GetAccountsAsync();
        // Any existing account blocks creation of all three samples, so a device with one account
        // keeps just that account.
        if (existingAccounts.Any())
        {
            _logger?.LogInformation("[ScreenshotMode] Accounts already exist, skipping creation");

            // Mark existing accounts as registered for nice screenshot
            foreach (var account in existingAccounts)
            {
                // Status and LastRegistered are assigned on the objects returned by
                // GetAccountsAsync. LastRegistered uses local time, not UTC.
                account.RegistrationStatus = SipRegistrationStatus.Registered;
                account.LastRegistered = DateTime.Now;
            }
            return;
        }

        // Demo account configurations
        var demoAccounts = new[]
        {
            (
                AccountName: "Work - Main Line",
                DisplayName: "John Smith",
                Username: "john.smith",
                Domain: "sip.example.com",
                ProxyServer: "sip.example.com",
                ProxyPort: 5060,
                IsDefault: true
            ),
            (
                AccountName: "Personal Mobile",
                DisplayName: "John Smith",
                Username: "john.personal",
                Domain: "voip.example.com",
                ProxyServer: "voip.example.com",
                ProxyPort: 5060,
                IsDefault: false
            ),
            (
                AccountName: "Office Extension 1001",
                DisplayName: "J. Smith",
                Username: "1001",
                Domain: "pbx.company.com",
                ProxyServer: "pbx.company.com",
                ProxyPort: 5060,
                IsDefault: false
            )
        };

        // Accounts are created one at a time in array order. The first tuple is the only one with
        // IsDefault set.
        foreach (var demoAccount in demoAccounts)
        {
            // Every request uses port 5060, UseSecureTransport false and the same fixed password
            // string. The proxy server equals the domain in each sample.
            var request = new CreateSipAccountRequest
            {
                AccountName = demoAccount.AccountName,
                OutboundDisplayName = demoAccount.DisplayName,
                Username = demoAccount.Username,
                Password = "demo-password-not-real", // Demo password
                Domain = demoAccount.Domain,
                ProxyServer = demoAccount.ProxyServer,
                ProxyPort = demoAccount.ProxyPort,
                UseSecureTransport = false,
                IsDefault = demoAccount.IsDefault
            };

            // The second element of the returned tuple is discarded. Only the account object is
            // used, to mark it registered below.
            var (account, _) = await _sipAccountService.CreateOrUpdateAccountAsync(request);

            // Mark as registered for screenshots
            account.RegistrationStatus = SipRegistrationStatus.Registered;
            // Set on the returned object straight after creation, the same way existing accounts
            // are handled above.
            account.LastRegistered = DateTime.Now;

            _logger?.LogInformation("[ScreenshotMode] Created demo account: {AccountName}", demoAccount.AccountName);
        }
    }

    /// <summary>
    /// Create realistic demo call history for screenshot
    /// </summary>
    private async Task CreateDemoCallHistoryAsync()
    {
        _logger?.LogInformation("[ScreenshotMode] Creating demo call history...");

        // Check if history already exists
        var existingHistory = await _callStateService.GetCallHistoryAsync(10);
        // Any existing record, asked for with a count of 10, stops the whole step, so a rerun does
        // not add a second set of samples.
        if (existingHistory.Any())
        {
            _logger?.LogInformation("[ScreenshotMode] Call history already exists, skipping creation");
            return;
        }

        var accounts = await _sipAccountService.GetAccountsAsync();
        // With no account there is nothing to fill AccountId and AccountName from, so the step
        // logs a warning and adds no records.
        if (!accounts.Any())
        {
            _logger?.LogWarning("[ScreenshotMode] No accounts available for call history");
            return;
        }

        // All records belong to whichever account GetAccountsAsync lists first. That need not be
        // the sample flagged as default.
        var mainAccount = accounts.First();
        // Captured once, in local time, so every record's times are offsets from the same instant.
        // The ten records range from 15 minutes ago to 25 days and 13 hours ago. For example, the
        // first starts at now minus 15 minutes, is answered 3 seconds later and ends at now minus
        // 10 minutes, five minutes after it started.
        var now = DateTime.Now;

        // Create realistic call scenarios
        var demoCallRecords = new[]
        {
            // Recent completed inbound call
            new CallRecord
            {
                // Each record gets a fresh Guid, so records from different runs never share an ID.
                // Inbound records put the account username in ToNumber and a caller name in
                // FromName. Outbound records put the username in FromNumber and use ToName. The
                // two missed calls have AnsweredTime null, IsMissed true and EndReason NoAnswer,
                // with EndTime 25 or 20 seconds after StartTime.
                Id = Guid.NewGuid(),
                AccountId = mainAccount.Id,
                AccountName = mainAccount.AccountName,
                FromNumber = "+44 20 7946 0958",
                FromName = "Alice Johnson",
                ToNumber = mainAccount.Username,
                Direction = CallDirection.Inbound,
                StartTime = now.AddMinutes(-15),
                AnsweredTime = now.AddMinutes(-15).AddSeconds(3),
                EndTime = now.AddMinutes(-10),
                EndReason = CallEndReason.RemoteHangup,
                IsMissed = false
            },
            // Recent completed outbound call
            new CallRecord
            {
                Id = Guid.NewGuid(),
                AccountId = mainAccount.Id,
                AccountName = mainAccount.AccountName,
                FromNumber = mainAccount.Username,
                ToNumber = "+44 161 496 0123",
                ToName = "Bob Martinez",
                Direction = CallDirection.Outbound,
                StartTime = now.AddHours(-1),
                AnsweredTime = now.AddHours(-1).AddSeconds(5),
                EndTime = now.AddHours(-1).AddMinutes(3),
                EndReason = CallEndReason.RemoteHangup,
                IsMissed = false
            },
            // Missed inbound call
            new CallRecord
            {
                Id = Guid.NewGuid(),
                AccountId = mainAccount.Id,
                AccountName = mainAccount.AccountName,
                FromNumber = "+44 113 496 0542",
                FromName = "Sarah Chen",
                ToNumber = mainAccount.Username,
                Direction = CallDirection.Inbound,
                StartTime = now.AddHours(-2),
                AnsweredTime = null,
                EndTime = now.AddHours(-2).AddSeconds(25),
                EndReason = CallEndReason.NoAnswer,
                IsMissed = true
            },
            // Recent completed inbound call (longer duration)
            new CallRecord
            {
                Id = Guid.NewGuid(),
                AccountId = mainAccount.Id,
                AccountName = mainAccount.AccountName,
                FromNumber = "+44 121 496 0347",
                FromName = "Michael Davis",
                ToNumber = mainAccount.Username,
                Direction = CallDirection.Inbound,
                StartTime = now.AddDays(-1).AddHours(-9),
                AnsweredTime = now.AddDays(-1).AddHours(-9).AddSeconds(2),
                EndTime = now.AddDays(-1).AddHours(-9).AddMinutes(7),
                EndReason = CallEndReason.UserHangup,
                IsMissed = false
            },
            // Recent completed outbound call
            new CallRecord
            {
                Id = Guid.NewGuid(),
                AccountId = mainAccount.Id,
                AccountName = mainAccount.AccountName,
                FromNumber = mainAccount.Username,
                ToNumber = "+44 20 7946 0401",
                ToName = "Tech Support",
                Direction = CallDirection.Outbound,
                StartTime = now.AddDays(-1).AddHours(-14),
                AnsweredTime = now.AddDays(-1).AddHours(-14).AddSeconds(12),
                EndTime = now.AddDays(-1).AddHours(-14).AddMinutes(15),
                EndReason = CallEndReason.RemoteHangup,
                IsMissed = false
            },
            // Recent completed inbound call
            new CallRecord
            {
                Id = Guid.NewGuid(),
                AccountId = mainAccount.Id,
                AccountName = mainAccount.AccountName,
                FromNumber = "+44 117 496 0890",
                FromName = "Jennifer Wilson",
                ToNumber = mainAccount.Username,
                Direction = CallDirection.Inbound,
                StartTime = now.AddDays(-3).AddHours(-10),
                AnsweredTime = now.AddDays(-3).AddHours(-10).AddSeconds(4),
                EndTime = now.AddDays(-3).AddHours(-10).AddMinutes(4),
                EndReason = CallEndReason.RemoteHangup,
                IsMissed = false
            },
            // Missed inbound call
            new CallRecord
            {
                Id = Guid.NewGuid(),
                AccountId = mainAccount.Id,
                AccountName = mainAccount.AccountName,
                FromNumber = "+44 131 496 0463",
                FromName = "David Thompson",
                ToNumber = mainAccount.Username,
                Direction = CallDirection.Inbound,
                StartTime = now.AddDays(-4).AddHours(-15),
                AnsweredTime = null,
                EndTime = now.AddDays(-4).AddHours(-15).AddSeconds(20),
                EndReason = CallEndReason.NoAnswer,
                IsMissed = true
            },
            // Recent completed outbound call
            new CallRecord
            {
                Id = Guid.NewGuid(),
                AccountId = mainAccount.Id,
                AccountName = mainAccount.AccountName,
                FromNumber = mainAccount.Username,
                ToNumber = "+44 29 2018 0825",
                ToName = "Emma Rodriguez",
                Direction = CallDirection.Outbound,
                StartTime = now.AddDays(-5).AddHours(-11),
                AnsweredTime = now.AddDays(-5).AddHours(-11).AddSeconds(6),
                EndTime = now.AddDays(-5).AddHours(-11).AddMinutes(2),
                EndReason = CallEndReason.RemoteHangup,
                IsMissed = false
            },
            // Recent completed inbound call
            new CallRecord
            {
                Id = Guid.NewGuid(),
                AccountId = mainAccount.Id,
                AccountName = mainAccount.AccountName,
                FromNumber = "+44 141 496 0412",
                FromName = "Robert Anderson",
                ToNumber = mainAccount.Username,
                Direction = CallDirection.Inbound,
                StartTime = now.AddDays(-20).AddHours(-8),
                AnsweredTime = now.AddDays(-20).AddHours(-8).AddSeconds(3),
                EndTime = now.AddDays(-20).AddHours(-8).AddMinutes(6),
                EndReason = CallEndReason.UserHangup,
                IsMissed = false
            },
            // Recent completed outbound call (long conversation)
            new CallRecord
            {
                Id = Guid.NewGuid(),
                AccountId = mainAccount.Id,
                AccountName = mainAccount.AccountName,
                FromNumber = mainAccount.Username,
                ToNumber = "+44 118 496 0549",
                ToName = "Customer Service",
                Direction = CallDirection.Outbound,
                StartTime = now.AddDays(-25).AddHours(-13),
                AnsweredTime = now.AddDays(-25).AddHours(-13).AddSeconds(8),
                EndTime = now.AddDays(-25).AddHours(-13).AddMinutes(12),
                EndReason = CallEndReason.RemoteHangup,
                IsMissed = false
            }
        };

        // Add all call records
        foreach (var record in demoCallRecords)
        {
            // Records are added one at a time in array order, newest first, each awaited before
            // the next. A failure partway stops the loop, and the exception goes up to
            // InitializeScreenshotModeAsync.
            await _callStateService.AddCallRecordAsync(record);
        }

        // Logs the array length, which is ten.
        _logger?.LogInformation("[ScreenshotMode] Created {Count} demo call records", demoCallRecords.Length);
    }
}
