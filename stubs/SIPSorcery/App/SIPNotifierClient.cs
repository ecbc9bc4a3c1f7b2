// Stands in for SIPSorcery.SIP.App's SIPNotifierClient: subscribes to an event package (RFC 6665;
// message-summary for voicemail, RFC 3842) with digest retry, refreshes the subscription, answers
// and reports each NOTIFY, and ends the subscription on Stop.
namespace SIPSorcery.SIP.App;

public class SIPNotifierClient
{
    private readonly SIPTransport _transport;
    private readonly SIPEndPoint _outboundProxy;
    private readonly SIPEventPackagesEnum _package;
    private readonly SIPURI _resource;
    private readonly string _username;
    private readonly string _domain;
    private readonly string _password;
    private readonly int _expiry;
    private readonly string _filter;
    private readonly string _callId = SIPText.NewCallId();
    private readonly string _localTag = SIPText.NewTag();
    private CancellationTokenSource _cts;
    private SIPDialogue _dialogue;
    private int _cseq;

    public event Action<SIPURI> SubscriptionSuccessful;
    public event Action<SIPURI, SIPResponseStatusCodesEnum, string> SubscriptionFailed;
    public event Action<SIPEventPackagesEnum, string> NotificationReceived;

    public SIPNotifierClient(SIPTransport sipTransport, SIPEndPoint outboundProxy, SIPEventPackagesEnum sipEventPackage,
        SIPURI resourceURI, string authUsername, string authDomain, string authPassword, int expiry, string filter)
    {
        _transport = sipTransport;
        _outboundProxy = outboundProxy;
        _package = sipEventPackage;
        _resource = resourceURI;
        _username = authUsername;
        _domain = authDomain;
        _password = authPassword;
        _expiry = expiry;
        _filter = filter;
    }

    public void Start()
    {
        _cts = new CancellationTokenSource();
        var ct = _cts.Token;
        _transport.AddDialogHandler(_callId, _localTag, OnNotify);
        _ = Task.Run(() => RunAsync(ct));
    }

    private async Task RunAsync(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            var response = await SubscribeAsync(_expiry, ct).ConfigureAwait(false);
            if (ct.IsCancellationRequested) return;
            if (response is null || response.StatusCode >= 300)
            {
                var status = response?.Status ?? SIPResponseStatusCodesEnum.RequestTimeout;
                SubscriptionFailed?.Invoke(_resource, status, response is null ? "No answer to SUBSCRIBE" : $"{response.StatusCode} {response.ReasonPhrase}");
                _transport.RemoveDialogHandler(_callId, _localTag);
                return;
            }
            SubscriptionSuccessful?.Invoke(_resource);
            var granted = response.Header.Expires > 0 ? response.Header.Expires : _expiry;
            try { await Task.Delay(TimeSpan.FromSeconds(Math.Max(1, granted * 3 / 4)), ct).ConfigureAwait(false); }
            catch (OperationCanceledException) { return; }
        }
    }

    private async Task<SIPResponse> SubscribeAsync(int expiry, CancellationToken ct)
    {
        SIPRequest req;
        if (_dialogue is null)
        {
            req = new SIPRequest(SIPMethodsEnum.SUBSCRIBE, _resource);
            req.Header.From = new SIPFromHeader(new SIPUserField(null, new SIPURI(_username, _domain, null), $";tag={_localTag}"));
            req.Header.To = new SIPToHeader(new SIPUserField(null, _resource, null));
            req.Header.CallId = _callId;
            req.Header.CSeq = ++_cseq;
            req.Header.CSeqMethod = SIPMethodsEnum.SUBSCRIBE;
        }
        else
        {
            req = _dialogue.GetInDialogRequest(SIPMethodsEnum.SUBSCRIBE);
        }
        req.Header.Event = SIPEventPackageNames.ToHeader(_package);
        req.Header.Expires = expiry;
        req.Header.Contact.Add(new SIPContactHeader(null, _transport.GetContactURI(_username, _outboundProxy)));
        if (_package == SIPEventPackagesEnum.MessageSummary)
            req.Header.UnknownHeaders.Add("Accept: application/simple-message-summary");
        if (_filter is not null) req.Body = _filter;

        var response = await SIPAuthenticatedRequest.SendAsync(_transport, _outboundProxy, req, _username, _password,
            r =>
            {
                if (_dialogue is null) r.Header.CSeq = Math.Max(r.Header.CSeq, ++_cseq);
                return r;
            }, null, ct).ConfigureAwait(false);
        if (response?.StatusCode is >= 200 and < 300 && _dialogue is null)
            _dialogue = SIPDialogue.FromUAC(req, response);
        if (_dialogue is not null) _dialogue.CSeq = Math.Max(_dialogue.CSeq, _cseq);
        return response;
    }

    private async Task OnNotify(SIPRequest request)
    {
        var status = request.Method == SIPMethodsEnum.NOTIFY ? SIPResponseStatusCodesEnum.Ok : SIPResponseStatusCodesEnum.MethodNotAllowed;
        await _transport.SendResponseAsync(SIPResponse.GetResponse(request, status, null)).ConfigureAwait(false);
        if (status != SIPResponseStatusCodesEnum.Ok) return;
        if (_dialogue is null && request.Header.Contact.FirstOrDefault() is { } contact)
        {
            // The NOTIFY overtook the 2xx: it sets up the dialog (RFC 6665 4.1.2.4).
            _dialogue = new SIPDialogue
            {
                CallId = _callId,
                LocalTag = _localTag,
                RemoteTag = request.Header.From.FromTag,
                LocalUserField = request.Header.To.UserField,
                RemoteUserField = request.Header.From.UserField,
                RemoteTarget = contact.ContactURI,
                RouteSet = request.Header.RecordRoutes.ToList(),
                CSeq = _cseq
            };
        }
        if (!string.IsNullOrEmpty(request.Body)) NotificationReceived?.Invoke(_package, request.Body);
    }

    /// <summary>Stops refreshing and ends the subscription (SUBSCRIBE with Expires 0).</summary>
    public void Stop()
    {
        _cts?.Cancel();
        _ = Task.Run(async () =>
        {
            if (_dialogue is not null)
            {
                using var cts = new CancellationTokenSource(SIPTransport.TransactionTimeout);
                await SubscribeAsync(0, cts.Token).ConfigureAwait(false);
            }
            _transport.RemoveDialogHandler(_callId, _localTag);
        });
    }
}
