/*
 * Forwards CRM operations for one extension to the API client, adding logging and a consistent
 * failure policy. Lookups swallow failures: status returns null, searches return an empty list and
 * the connection test returns false. Authentication failures in status and searches log as
 * warnings rather than errors. Connect, disconnect and call-activity logging instead log and
 * rethrow, so callers see the failure. Connecting first fetches an OAuth URL from the API and only
 * then opens it in the system browser.
 */
using System.Net.Http;
using Microsoft.Extensions.Logging;
using Softphone.Shared.Models.Crm;
using Softphone.Shared.Services.Interfaces;
using BrowserLaunchMode = Softphone.Shared.Services.Interfaces.BrowserLaunchMode;

namespace Softphone.Shared.Services.Crm;

/// <summary>
/// Service for managing CRM integration - platform-agnostic business logic
/// </summary>
public class CrmService : ICrmService
{
    private readonly IApiClient _apiClient;
    private readonly IBrowserService _browserService;
    private readonly ILogger<CrmService>? _logger;

    public CrmService(
        IApiClient apiClient,
        IBrowserService browserService,
        ILogger<CrmService>? logger = null)
    {
        // Rejects missing dependencies at construction; only the logger may be null.
        _apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
        _browserService = browserService ?? throw new ArgumentNullException(nameof(browserService));
        _logger = logger;
    }

    public async Task<CrmStatus?> GetCrmStatusAsync(Guid extensionId)
    {
        try
        {
            return await _apiClient.GetCrmStatusAsync(extensionId);
        }
        catch (System.Security.Authentication.AuthenticationException ex)
        {
            // Both catch paths return null, so a null result does not tell the caller whether
            // authentication was missing, the call failed or the API returned no status.
            _logger?.LogWarning(ex, "Not authenticated for extension {ExtensionId}", extensionId);
            return null;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error getting CRM status for extension {ExtensionId}", extensionId);
            return null;
        }
    }

    public async Task ConnectToCrmAsync(Guid extensionId, string provider)
    {
        try
        {
            // Get the OAuth URL from our API
            var urlResponse = await _apiClient.GetCrmOAuthUrlAsync(extensionId, provider);
            
            // A missing response or empty URL throws here; the catch below logs it and rethrows,
            // and no browser is opened.
            if (urlResponse == null || string.IsNullOrEmpty(urlResponse.AuthUrl))
            {
                throw new InvalidOperationException("Invalid OAuth URL response");
            }

            // Open the OAuth URL in the system browser
            await _browserService.OpenAsync(urlResponse.AuthUrl, BrowserLaunchMode.SystemPreferred);
            
            // This method returns once the browser is launched and does not wait for the OAuth
            // flow to finish.
            _logger?.LogInformation("Opened OAuth URL for {Provider}", provider);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error initiating OAuth for {Provider}", provider);
            // Rethrows with the original stack trace after logging, so the caller can report the
            // failure.
            throw;
        }
    }

    public async Task DisconnectFromCrmAsync(Guid extensionId)
    {
        try
        {
            await _apiClient.DisconnectFromCrmAsync(extensionId);
            _logger?.LogInformation("Successfully disconnected CRM for extension {ExtensionId}", extensionId);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error disconnecting CRM for extension {ExtensionId}", extensionId);
            // Unlike the lookups, a failed disconnect reaches the caller.
            throw;
        }
    }

    public async Task<bool> TestConnectionAsync(Guid extensionId)
    {
        try
        {
            return await _apiClient.TestCrmConnectionAsync(extensionId);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error testing CRM connection for extension {ExtensionId}", extensionId);
            // A thrown error and a failed test both give false, so callers cannot tell them apart.
            return false;
        }
    }

    public async Task<List<CrmContact>> SearchContactsByPhoneAsync(Guid extensionId, string phoneNumber)
    {
        try
        {
            return await _apiClient.SearchCrmContactsByPhoneAsync(extensionId, phoneNumber);
        }
        catch (System.Security.Authentication.AuthenticationException ex)
        {
            _logger?.LogWarning(ex, "Not authenticated for extension {ExtensionId}", extensionId);
            // Returns a new empty list rather than null, so callers can iterate the result without
            // a null check.
            return new List<CrmContact>();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error searching contacts by phone for extension {ExtensionId}", extensionId);
            return new List<CrmContact>();
        }
    }

    public async Task<List<CrmContact>> SearchContactsAsync(Guid extensionId, string searchTerm)
    {
        try
        {
            return await _apiClient.SearchCrmContactsAsync(extensionId, searchTerm);
        }
        catch (System.Security.Authentication.AuthenticationException ex)
        {
            _logger?.LogWarning(ex, "Not authenticated for extension {ExtensionId}", extensionId);
            // Same policy as the phone search: authentication issues log as warnings, and every
            // failure yields an empty list.
            return new List<CrmContact>();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error searching contacts for extension {ExtensionId}", extensionId);
            return new List<CrmContact>();
        }
    }

    public async Task<string?> LogCallActivityAsync(Guid extensionId, CallActivityRequest request)
    {
        try
        {
            var activityId = await _apiClient.LogCrmCallActivityAsync(extensionId, request);
            _logger?.LogInformation(
                "Successfully logged call activity for extension {ExtensionId}. Activity ID: {ActivityId}",
                extensionId,
                activityId);
            return activityId;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error logging call activity for extension {ExtensionId}", extensionId);
            // Rethrows so the caller knows the activity was not recorded, instead of getting a
            // null ID.
            throw;
        }
    }

}
