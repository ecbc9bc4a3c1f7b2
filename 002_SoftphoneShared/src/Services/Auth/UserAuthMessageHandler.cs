using System.Net;
using System.Net.Http.Headers;

namespace Softphone.Shared.Services.Auth;

/// <summary>
/// Puts the signed-in user's access token on each request. A 401 gets one retry with a refreshed
/// token; when there is none the 401 is passed on for the caller to read as "not signed in".
/// </summary>
public sealed class UserAuthMessageHandler : DelegatingHandler
{
    private readonly IUserAuthService _auth;

    public UserAuthMessageHandler(IUserAuthService auth)
    {
        _auth = auth;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var token = await _auth.GetAccessTokenAsync(cancellationToken).ConfigureAwait(false);
        // The body is kept so the request can be sent a second time.
        var body = request.Content is null ? null : await request.Content.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(false);
        var contentHeaders = request.Content?.Headers.ToList();
        if (token is not null)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }

        var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.StatusCode != HttpStatusCode.Unauthorized || token is null)
        {
            return response;
        }

        var refreshed = await _auth.RefreshAccessTokenAsync(token, cancellationToken).ConfigureAwait(false);
        if (refreshed is null)
        {
            return response;
        }

        response.Dispose();
        var retry = new HttpRequestMessage(request.Method, request.RequestUri) { Version = request.Version };
        foreach (var header in request.Headers)
        {
            retry.Headers.TryAddWithoutValidation(header.Key, header.Value);
        }
        if (body is not null)
        {
            retry.Content = new ByteArrayContent(body);
            foreach (var header in contentHeaders!)
            {
                retry.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
        }
        retry.Headers.Authorization = new AuthenticationHeaderValue("Bearer", refreshed);
        return await base.SendAsync(retry, cancellationToken).ConfigureAwait(false);
    }
}
