// Stands in for SIPSorcery.SIP.App's SIPDialogue and SIPCallDescriptor, and the digest retry every
// client of the library shares: a request answered 401/407 is sent once more with credentials.
namespace SIPSorcery.SIP.App;

/// <summary>An established dialog (RFC 3261 12): tags, remote target, route set and local CSeq.</summary>
public class SIPDialogue
{
    public string CallId { get; init; }
    public string LocalTag { get; init; }
    public string RemoteTag { get; set; }
    public SIPUserField LocalUserField { get; init; }
    public SIPUserField RemoteUserField { get; init; }
    public SIPURI RemoteTarget { get; set; }
    public List<string> RouteSet { get; init; } = new();
    public int CSeq { get; set; }

    /// <summary>The dialog a client transaction's 2xx sets up; the route set is the response's
    /// Record-Route in reverse.</summary>
    public static SIPDialogue FromUAC(SIPRequest request, SIPResponse response) => new()
    {
        CallId = request.Header.CallId,
        LocalTag = request.Header.From.FromTag,
        RemoteTag = response.Header.To.ToTag,
        LocalUserField = request.Header.From.UserField,
        RemoteUserField = response.Header.To.UserField,
        RemoteTarget = response.Header.Contact.FirstOrDefault()?.ContactURI ?? request.URI,
        RouteSet = Enumerable.Reverse(response.Header.RecordRoutes).ToList(),
        CSeq = request.Header.CSeq
    };

    /// <summary>The dialog a server sets up by answering a request with <paramref name="localTag"/>.</summary>
    public static SIPDialogue FromUAS(SIPRequest request, string localTag) => new()
    {
        CallId = request.Header.CallId,
        LocalTag = localTag,
        RemoteTag = request.Header.From.FromTag,
        LocalUserField = new SIPUserField(request.Header.To.ToName, request.Header.To.ToURI, $";tag={localTag}"),
        RemoteUserField = request.Header.From.UserField,
        RemoteTarget = request.Header.Contact.FirstOrDefault()?.ContactURI ?? request.Header.From.FromURI,
        RouteSet = request.Header.RecordRoutes.ToList(),
        CSeq = Random.Shared.Next(1, 10000)
    };

    public SIPRequest GetInDialogRequest(SIPMethodsEnum method)
    {
        var req = new SIPRequest(method, RemoteTarget);
        req.Header.From = new SIPFromHeader(new SIPUserField(LocalUserField.Name, LocalUserField.URI, $";tag={LocalTag}"));
        req.Header.To = new SIPToHeader(new SIPUserField(RemoteUserField.Name, RemoteUserField.URI, $";tag={RemoteTag}"));
        req.Header.CallId = CallId;
        req.Header.CSeq = method == SIPMethodsEnum.ACK ? CSeq : ++CSeq;
        req.Header.CSeqMethod = method;
        req.Header.Routes = RouteSet.ToList();
        return req;
    }
}

public class SIPCallDescriptor
{
    public string Username { get; }
    public string Password { get; }
    public string Uri { get; }
    public string From { get; }
    public string To { get; }
    public List<string> CustomHeaders { get; }
    public string AuthUsername { get; }

    public SIPCallDescriptor(string username, string password, string uri, string from, string to, string routeSet,
        List<string> customHeaders, string authUsername, SIPCallDirection callDirection, string contentType,
        string content, System.Net.IPAddress mangleIPAddress)
    {
        Username = username;
        Password = password;
        Uri = uri;
        From = from;
        To = to;
        CustomHeaders = customHeaders;
        AuthUsername = authUsername;
    }
}

internal static class SIPAuthenticatedRequest
{
    /// <summary>
    /// Sends <paramref name="request"/> as a transaction; a 401/407 challenge is answered once
    /// with a copy that carries the digest. <paramref name="beforeSend"/> sees (and may replace)
    /// each request just before it goes. Returns the final response, null on timeout.
    /// </summary>
    public static async Task<SIPResponse> SendAsync(SIPTransport transport, SIPEndPoint dst, SIPRequest request,
        string username, string password, Func<SIPRequest, SIPRequest> beforeSend = null,
        Action<SIPResponse> provisional = null, CancellationToken cancellationToken = default)
    {
        request = beforeSend?.Invoke(request) ?? request;
        var response = await transport.SendTransactionAsync(dst, request, provisional, cancellationToken).ConfigureAwait(false);
        if (response?.Status is not (SIPResponseStatusCodesEnum.Unauthorised or SIPResponseStatusCodesEnum.ProxyAuthenticationRequired)
            || username is null)
            return response;

        var challenge = response.Header.AuthenticationHeaders
            .FirstOrDefault(a => a.HeaderName is "WWW-Authenticate" or "Proxy-Authenticate");
        if (challenge is null) return response;
        var retry = request.Copy();
        var auth = SIPAuthorisationDigest.GetAuthorisationHeader(challenge, username, password ?? "", request.Method, request.URI.ToString());
        retry.Header.AuthenticationHeaders.RemoveAll(a => a.HeaderName == auth.HeaderName);
        retry.Header.AuthenticationHeaders.Add(auth);
        retry = beforeSend?.Invoke(retry) ?? retry;
        return await transport.SendTransactionAsync(dst, retry, provisional, cancellationToken).ConfigureAwait(false);
    }
}
