/*
 * Wraps the portal's operator console HTTP API: read endpoints for phone systems, context, state
 * and directory search, and call-control actions. Reads go through GetAsync, which sends the
 * request, maps any non-success status to a ConsoleApiException, then deserializes the body. A
 * JSON null body becomes an empty response object. Actions go through PostActionAsync, which
 * serializes the request and tries to read a typed CallControlResponse whatever the status. It
 * falls back to status mapping only when no body parses. SendAsync resolves the base URL on every
 * request and turns transport failures, other than cancellation, into an Unreachable
 * ConsoleApiException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;

using Microsoft.Extensions.Logging;
using DataModels.ApiModels.OperatorConsole;
using Softphone.Shared.Services.Auth;

namespace Softphone.Shared.Services.OperatorConsole;

/// <summary>
/// <see cref="IConsoleApiClient"/> backed by a dedicated <see cref="HttpClient"/>
/// whose base address is taken from <see cref="IPortalHostProvider"/> per request.
/// This client never touches the auth state and has no opinion on why a request
/// was unauthorized — that judgement belongs to the view model.
/// </summary>
public sealed class ConsoleApiClient : IConsoleApiClient
{
    /// <summary>
    /// Shared by request serialization and response parsing: camelCase names on write,
    /// case-insensitive property matching on read.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new()
    {
        PropertyNameCaseInsensitive = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    private readonly HttpClient _http;
    private readonly IPortalHostProvider _portalHost;
    private readonly ILogger<ConsoleApiClient>? _logger;

    public ConsoleApiClient(HttpClient http, IPortalHostProvider portalHost, ILogger<ConsoleApiClient>? logger = null)
    {
        _http = http;
        _portalHost = portalHost;
        _logger = logger;
    }

    public async Task<IReadOnlyList<ConsolePhoneSystemInfo>> GetPhoneSystemsAsync(CancellationToken cancellationToken = default)
    {
        // A body of JSON null deserializes to null, so it is swapped for an empty list and callers
        // never get null.
        var systems = await GetAsync<List<ConsolePhoneSystemInfo>>("api/v1/console/phone-systems", cancellationToken).ConfigureAwait(false);
        return systems ?? new List<ConsolePhoneSystemInfo>();
    }

    public async Task<ConsoleContextResponse> GetContextAsync(Guid phoneSystemId, CancellationToken cancellationToken = default)
    {
        var context = await GetAsync<ConsoleContextResponse>($"api/v1/console/{phoneSystemId:D}/context", cancellationToken).ConfigureAwait(false);
        return context ?? new ConsoleContextResponse();
    }

    public async Task<ConsoleStateResponse> GetStateAsync(Guid phoneSystemId, CancellationToken cancellationToken = default)
    {
        var state = await GetAsync<ConsoleStateResponse>($"api/v1/console/{phoneSystemId:D}/state", cancellationToken).ConfigureAwait(false);
        return state ?? new ConsoleStateResponse();
    }

    public async Task<ConsoleDirectoryResponse> SearchDirectoryAsync(Guid phoneSystemId, string query, CancellationToken cancellationToken = default)
    {
        // A null query is sent as an empty one, and escaping keeps reserved characters inside the
        // parameter, e.g. "a&b" becomes "a%26b" rather than starting a new parameter.
        var path = $"api/v1/console/{phoneSystemId:D}/directory?q={Uri.EscapeDataString(query ?? string.Empty)}";
        var directory = await GetAsync<ConsoleDirectoryResponse>(path, cancellationToken).ConfigureAwait(false);
        return directory ?? new ConsoleDirectoryResponse();
    }

    public Task<CallControlResponse> OriginateAsync(Guid phoneSystemId, string destination, CancellationToken cancellationToken = default)
    {
        // Originate, hangup, transfer and pickup each mint a new key per call.
        return PostActionAsync(phoneSystemId, "originate", new OriginateActionRequest
        {
            Destination = destination,
            IdempotencyKey = NewIdempotencyKey()
        }, cancellationToken);
    }

    public Task<CallControlResponse> HangupAsync(Guid phoneSystemId, Guid systemCallId, CancellationToken cancellationToken = default)
    {
        return PostActionAsync(phoneSystemId, "hangup", new CallTargetedActionRequest
        {
            SystemCallId = systemCallId,
            IdempotencyKey = NewIdempotencyKey()
        }, cancellationToken);
    }

    public Task<CallControlResponse> TransferAsync(Guid phoneSystemId, Guid systemCallId, string destination, CancellationToken cancellationToken = default)
    {
        return PostActionAsync(phoneSystemId, "transfer", new TransferActionRequest
        {
            SystemCallId = systemCallId,
            Destination = destination,
            IdempotencyKey = NewIdempotencyKey()
        }, cancellationToken);
    }

    public Task<CallControlResponse> PickupAsync(Guid phoneSystemId, Guid systemCallId, CancellationToken cancellationToken = default)
    {
        return PostActionAsync(phoneSystemId, "pickup", new CallTargetedActionRequest
        {
            SystemCallId = systemCallId,
            IdempotencyKey = NewIdempotencyKey()
        }, cancellationToken);
    }

    /// <summary>
    /// Unlike the other actions, the idempotency key comes from the caller instead of being minted
    /// here.
    /// </summary>
    public Task<CallControlResponse> MonitorAsync(Guid phoneSystemId, Guid systemCallId, ConsoleMonitorMode mode, string idempotencyKey, CancellationToken cancellationToken = default)
    {
        return PostActionAsync(phoneSystemId, "monitor", new MonitorActionRequest
        {
            SystemCallId = systemCallId,
            Mode = mode,
            IdempotencyKey = idempotencyKey
        }, cancellationToken);
    }

    /// <summary>
    /// A fresh key for each distinct operator gesture.
    /// </summary>
    public static string NewIdempotencyKey() => Guid.NewGuid().ToString("N");

    // ------------------------------------------------------------------
    // HTTP
    // ------------------------------------------------------------------

    private async Task<T?> GetAsync<T>(string path, CancellationToken cancellationToken)
    {
        // Status is checked before reading, so an error body is never parsed as T. A malformed
        // success body surfaces as a JSON exception, not a ConsoleApiException.
        using var response = await SendAsync(HttpMethod.Get, path, jsonBody: null, cancellationToken).ConfigureAwait(false);
        await EnsureSuccessAsync(response, cancellationToken).ConfigureAwait(false);
        return await response.Content.ReadFromJsonAsync<T>(Json, cancellationToken).ConfigureAwait(false);
    }

    private async Task<CallControlResponse> PostActionAsync<TRequest>(Guid phoneSystemId, string action, TRequest body, CancellationToken cancellationToken)
    {
        // Example: hangup on a system yields "api/v1/console/<id in D format>/actions/hangup".
        var path = $"api/v1/console/{phoneSystemId:D}/actions/{action}";
        var json = JsonSerializer.Serialize(body, Json);
        using var response = await SendAsync(HttpMethod.Post, path, json, cancellationToken).ConfigureAwait(false);

        // The control endpoint answers with a typed body for every outcome it
        // understood, so the operator sees a reason rather than a toast. A
        // non-success status with no typed body means the request never reached
        // the control layer.
        var parsed = await ReadResponseAsync(response, cancellationToken).ConfigureAwait(false);
        if (parsed is not null)
        {
            return parsed;
        }

        // Reached only when the body did not parse or was JSON null. A non-success status throws
        // its mapped error here, and a success status falls through to the execution_failed
        // result.
        await EnsureSuccessAsync(response, cancellationToken).ConfigureAwait(false);
        return CallControlResponse.Fail("execution_failed", "The portal returned no result.");
    }

    private async Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, string? jsonBody, CancellationToken cancellationToken)
    {
        var baseUrl = await _portalHost.GetPortalBaseUrlAsync(cancellationToken).ConfigureAwait(false);
        using var request = new HttpRequestMessage(method, baseUrl.TrimEnd('/') + "/" + path.TrimStart('/'));
        if (jsonBody is not null)
        {
            request.Content = new StringContent(jsonBody, System.Text.Encoding.UTF8, "application/json");
        }
        try
        {
            return await _http.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger?.LogWarning(ex, "Console request to {Path} failed.", path);
            throw new ConsoleApiException(ConsoleApiError.Unreachable, "Could not reach the portal. Check your connection.", ex);
        }
    }

    private static async Task<CallControlResponse?> ReadResponseAsync(HttpResponseMessage response, CancellationToken cancellationToken)
    {
        try
        {
            // Any read or parse failure, such as an empty or non-JSON body, yields null.
            return await response.Content.ReadFromJsonAsync<CallControlResponse>(Json, cancellationToken).ConfigureAwait(false);
        }
        catch
        {
            // No readable body — the caller maps the status code instead.
            return null;
        }
    }

    private static async Task EnsureSuccessAsync(HttpResponseMessage response, CancellationToken cancellationToken)
    {
        if (response.IsSuccessStatusCode)
        {
            return;
        }

        // Example: 409 maps to Conflict with "That call is no longer active." Any status not
        // listed, such as 400 or 500, maps to Unexpected.
        var (error, message) = response.StatusCode switch
        {
            HttpStatusCode.Unauthorized => (ConsoleApiError.NotSignedIn, "Your portal sign-in has expired. Sign in again."),
            HttpStatusCode.Forbidden => (ConsoleApiError.Forbidden, "You do not have permission to do that."),
            HttpStatusCode.NotFound => (ConsoleApiError.NotFound, "That phone system is not available."),
            HttpStatusCode.Conflict => (ConsoleApiError.Conflict, "That call is no longer active."),
            HttpStatusCode.TooManyRequests => (ConsoleApiError.RateLimited, "Too many actions in a short time. Wait a moment and try again."),
            _ => (ConsoleApiError.Unexpected, "The portal could not complete that request.")
        };

        // The raw body is kept only as the exception's detail, never as its message.
        var detail = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
        throw new ConsoleApiException(error, message, detail: Truncate(detail));
    }

    /// <summary>
    /// An empty or whitespace-only body gives null. Anything longer than 500 characters keeps only
    /// its first 500, so a 2,000-character error page is cut to 500.
    /// </summary>
    private static string? Truncate(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Length <= 500 ? value : value[..500];
}

/// <summary>
/// I/O and transport failures from <see cref="ConsoleApiClient"/>. The message is
/// operator-safe; the optional <c>detail</c> is for logs only and
/// must not be surfaced in the UI.
/// </summary>
public sealed class ConsoleApiException : Exception
{
    /// <summary>
    /// The message goes to the base Exception, while Error gives callers a category to branch on
    /// without parsing text.
    /// </summary>
    public ConsoleApiException(ConsoleApiError error, string message, Exception? inner = null, string? detail = null)
        : base(message, inner)
    {
        Error = error;
        Detail = detail;
    }

    public ConsoleApiError Error { get; }

    public string? Detail { get; }
}
