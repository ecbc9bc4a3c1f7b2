// Stands in for SIPSorcery.SIP.App's SIPRegistrationUserAgent: keeps one AOR registered (REGISTER
// with digest retry), refreshes before expiry, retries after failures, and unregisters on Stop.
namespace SIPSorcery.SIP.App;

public class SIPRegistrationUserAgent
{
    private readonly SIPTransport _transport;
    private readonly string _username;
    private readonly string _password;
    private readonly string _server;
    private readonly int _expiry;
    private readonly int _maxRegAttemptTimeout;
    private readonly int _failureRetryInterval;
    private readonly int _maxRegisterAttempts;
    private readonly bool _exitOnUnequivocalFailure;
    private readonly SIPURI _aor;
    private readonly string _callId = SIPText.NewCallId();
    private int _cseq;
    private CancellationTokenSource _cts;
    private volatile bool _registered;

    public string UserAgent { get; init; }
    public Func<SIPRequest, SIPRequest> AdjustRegister { get; init; }
    public SIPEndPoint OutboundProxy { get; init; }

    public event Action<SIPURI, SIPResponse> RegistrationSuccessful;
    public event Action<SIPURI, SIPResponse, string> RegistrationFailed;
    public event Action<SIPURI, SIPResponse, string> RegistrationTemporaryFailure;
    public event Action<SIPURI, SIPResponse> RegistrationRemoved;

    /// <param name="maxRegAttemptTimeout">Seconds to wait for the answer to one REGISTER.</param>
    /// <param name="failureRetryInterval">Seconds before trying again after a failure.</param>
    /// <param name="maxRegisterAttempts">Temporary failures in a row after which the registration counts as failed.</param>
    /// <param name="sendUsernameInContact">Kept for callers; the Contact here always carries the user.</param>
    public SIPRegistrationUserAgent(SIPTransport sipTransport, string username, string password, string server,
        int expiry, int maxRegAttemptTimeout = 60, int failureRetryInterval = 300, int maxRegisterAttempts = 3,
        bool exitOnUnequivocalFailure = true, bool sendUsernameInContact = false)
    {
        _transport = sipTransport;
        _username = username;
        _password = password;
        _server = server;
        _expiry = expiry;
        _maxRegAttemptTimeout = maxRegAttemptTimeout;
        _failureRetryInterval = failureRetryInterval;
        _maxRegisterAttempts = maxRegisterAttempts;
        _exitOnUnequivocalFailure = exitOnUnequivocalFailure;
        _aor = new SIPURI(username, server, null);
    }

    public void Start()
    {
        _cts = new CancellationTokenSource();
        var ct = _cts.Token;
        _ = Task.Run(() => RunAsync(ct));
    }

    private async Task RunAsync(CancellationToken ct)
    {
        var temporaryFailures = 0;
        while (!ct.IsCancellationRequested)
        {
            SIPResponse response;
            using (var attempt = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                attempt.CancelAfter(TimeSpan.FromSeconds(_maxRegAttemptTimeout));
                response = await SendRegisterAsync(_expiry, attempt.Token).ConfigureAwait(false);
            }
            if (ct.IsCancellationRequested) return;

            TimeSpan wait;
            if (response is not null && response.StatusCode is >= 200 and < 300)
            {
                temporaryFailures = 0;
                _registered = true;
                RegistrationSuccessful?.Invoke(_aor, response);
                wait = TimeSpan.FromSeconds(Math.Max(1, GrantedExpiry(response) * 3 / 4));
            }
            else if (response?.Status is SIPResponseStatusCodesEnum.Unauthorised
                     or SIPResponseStatusCodesEnum.ProxyAuthenticationRequired or SIPResponseStatusCodesEnum.Forbidden
                     or SIPResponseStatusCodesEnum.NotFound)
            {
                // The server refused these credentials: trying again will not help.
                _registered = false;
                RegistrationFailed?.Invoke(_aor, response, $"Registration refused: {response.StatusCode} {response.ReasonPhrase}");
                if (_exitOnUnequivocalFailure) return;
                wait = TimeSpan.FromSeconds(_failureRetryInterval);
            }
            else
            {
                var reason = response is null ? "No answer to REGISTER" : $"{response.StatusCode} {response.ReasonPhrase}";
                RegistrationTemporaryFailure?.Invoke(_aor, response, reason);
                if (++temporaryFailures >= _maxRegisterAttempts)
                {
                    _registered = false;
                    temporaryFailures = 0;
                    RegistrationFailed?.Invoke(_aor, response, $"Registration failed after {_maxRegisterAttempts} attempts: {reason}");
                }
                wait = TimeSpan.FromSeconds(_failureRetryInterval);
            }
            try { await Task.Delay(wait, ct).ConfigureAwait(false); }
            catch (OperationCanceledException) { return; }
        }
    }

    /// <summary>The expiry the registrar granted to our contact, else the one asked for.</summary>
    private int GrantedExpiry(SIPResponse response)
    {
        var ours = response.Header.Contact.FirstOrDefault(c => c.ContactURI.Host == _transport.ContactHost);
        if (int.TryParse(ours?.ContactParameters.Get("expires"), out var granted)) return granted;
        return response.Header.Expires > 0 ? response.Header.Expires : _expiry;
    }

    private Task<SIPResponse> SendRegisterAsync(int expiry, CancellationToken ct)
    {
        var req = new SIPRequest(SIPMethodsEnum.REGISTER, new SIPURI(null, _server, null));
        req.Header.From = new SIPFromHeader(new SIPUserField(null, _aor, $";tag={SIPText.NewTag()}"));
        req.Header.To = new SIPToHeader(new SIPUserField(null, _aor, null));
        req.Header.CallId = _callId;
        req.Header.CSeq = Interlocked.Increment(ref _cseq);
        req.Header.CSeqMethod = SIPMethodsEnum.REGISTER;
        req.Header.Contact.Add(new SIPContactHeader(null, _transport.GetContactURI(_username, OutboundProxy), $";expires={expiry}"));
        req.Header.Expires = expiry;
        req.Header.UserAgent = UserAgent;
        return SIPAuthenticatedRequest.SendAsync(_transport, OutboundProxy, req, _username, _password,
            r =>
            {
                // Each copy made for the digest retry counts as a new CSeq of this registration.
                r.Header.CSeq = Math.Max(r.Header.CSeq, Interlocked.Increment(ref _cseq));
                return AdjustRegister?.Invoke(r) ?? r;
            }, null, ct);
    }

    /// <summary>Stops refreshing; when registered and <paramref name="sendZeroExpiry"/>, removes
    /// the binding (REGISTER with Expires 0) in the background.</summary>
    public void Stop(bool sendZeroExpiry = true)
    {
        _cts?.Cancel();
        if (!_registered || !sendZeroExpiry) return;
        _registered = false;
        _ = Task.Run(async () =>
        {
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(_maxRegAttemptTimeout));
            var response = await SendRegisterAsync(0, cts.Token).ConfigureAwait(false);
            if (response is not null && response.StatusCode is >= 200 and < 300)
                RegistrationRemoved?.Invoke(_aor, response);
        });
    }
}
