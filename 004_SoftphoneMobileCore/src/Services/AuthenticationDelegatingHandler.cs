using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Mobile.Core.Services;

/// <summary>
/// HTTP message handler that automatically injects the appropriate Bearer token for each request.
/// Supports multiple tenants simultaneously by tracking the current extension context.
/// </summary>
public class AuthenticationDelegatingHandler : DelegatingHandler
{
    private readonly ITokenManager _tokenManager;
    private readonly ILogger<AuthenticationDelegatingHandler>? _logger;

    /// <summary>
    /// Initializes a new instance of AuthenticationDelegatingHandler.
    /// </summary>
    /// <param name="tokenManager">Token manager for storing and retrieving tokens.</param>
    /// <param name="logger">Optional logger.</param>
    public AuthenticationDelegatingHandler(ITokenManager tokenManager, ILogger<AuthenticationDelegatingHandler>? logger = null)
    {
        // A null token manager fails at construction. The logger may be absent, so every log call
        // below goes through a null check.
        _tokenManager = tokenManager ?? throw new ArgumentNullException(nameof(tokenManager));
        _logger = logger;
    }

    /// <summary>
    /// Sends an HTTP request with the appropriate Bearer token based on the current extension context.
    /// The extension ID can be passed via the X-Extension-Id header by API service methods.
    /// If no header is present, falls back to the current default extension.
    /// </summary>
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // Check if the request specifies an extension ID via header
        Guid? extensionId = null;
        if (request.Headers.TryGetValues("X-Extension-Id", out var extIdHeaders))
        {
            // Only the first header value is used. An empty or unparsable value is left on the
            // request, and the default extension is used instead.
            var extIdHeader = extIdHeaders.FirstOrDefault();
            if (!string.IsNullOrEmpty(extIdHeader) && Guid.TryParse(extIdHeader, out var parsedId))
            {
                extensionId = parsedId;
                // Remove the custom header before sending
                request.Headers.Remove("X-Extension-Id");
            }
        }

        // Fall back to default extension if not specified in request
        if (!extensionId.HasValue)
        {
            // This lookup is not given the cancellation token, so cancelling the request does not
            // stop it.
            extensionId = await _tokenManager.GetDefaultExtensionIdAsync();
        }

        // Inject the appropriate token if we have an extension ID
        if (extensionId.HasValue)
        {
            var token = await _tokenManager.GetExtensionTokenAsync(extensionId.Value, cancellationToken);
            if (!string.IsNullOrEmpty(token))
            {
                // This replaces any Authorization header already set on the request.
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            }
            else
            {
                // The request is still sent without a token. Only the path is logged, so the query
                // string stays out of the log.
                _logger?.LogWarning("[Auth] No token available for extension {ExtensionId} - request to {Url} will be unauthenticated",
                    extensionId.Value, request.RequestUri?.AbsolutePath);
            }
        }
        else
        {
            _logger?.LogWarning("[Auth] No extension ID available - request to {Url} will be unauthenticated",
                request.RequestUri?.AbsolutePath);
        }

        // The response is returned unchanged. This handler does not retry on any status code.
        var response = await base.SendAsync(request, cancellationToken);

        return response;
    }
}
