// Stands in for SIPSorcery.SIP.App's SIPUserAgent and SIPServerUserAgent: one call leg. Outgoing:
// INVITE with digest retry, trying/ringing/answer, ACK, CANCEL. Incoming: 100 Trying, 180 Ringing,
// 200 answer. In the dialog: BYE, re-INVITE (hold/resume, SDP refresh), REFER (blind and attended
// transfer, RFC 3515 / 3891) with its NOTIFY progress, INFO, and RFC 4733 DTMF over the media session.
using System.Net;
using SIPSorcery.Net;

namespace SIPSorcery.SIP.App;

public class SIPUserAgent
{
    private const string SdpContentType = "application/sdp";

    private readonly SIPTransport _transport;
    private readonly SIPEndPoint _outboundProxy;
    private SIPRequest _pendingInvite;
    private SIPServerUserAgent _uas;
    private TaskCompletionSource<int> _transferResult;
    private uint _lastDtmfTimestamp;
    private bool _cancelRequested;

    public SIPUserAgent(SIPTransport transport, SIPEndPoint outboundProxy)
    {
        _transport = transport;
        _outboundProxy = outboundProxy;
    }

    public SIPDialogue Dialogue { get; private set; }
    public IMediaSession MediaSession { get; private set; }
    public bool IsCallActive => Dialogue is not null && MediaSession is { IsClosed: false };

    public event Action<SIPResponse> ClientCallRinging;
    public event Action<SIPResponse> ClientCallAnswered;
    public event Action<string, SIPResponse> ClientCallFailed;
    /// <summary>The far end ended the call (BYE).</summary>
    public event Action<SIPDialogue> OnCallHungup;
    /// <summary>A DTMF digit arrived (RFC 4733 event or SIP INFO): tone and duration.</summary>
    public event Action<byte, int> OnDtmfTone;
    /// <summary>The far end asks us to call Refer-To (with a Replaces value for an attended
    /// transfer). Return true to accept (202); report the new call with <see cref="NotifyTransferProgress"/>.</summary>
    public event Func<SIPURI, string, bool> OnTransferRequested;

    private void AttachMedia(IMediaSession media)
    {
        MediaSession = media;
        media.OnRtpEvent += OnRtpEvent;
    }

    private void OnRtpEvent(IPEndPoint remote, RTPEvent rtpEvent, RTPHeader header)
    {
        // One tone is several packets with one timestamp; it is reported once, at its end.
        if (!rtpEvent.EndOfEvent || header.Timestamp == _lastDtmfTimestamp) return;
        _lastDtmfTimestamp = header.Timestamp;
        OnDtmfTone?.Invoke(rtpEvent.EventID, rtpEvent.Duration);
    }

    // ── Outgoing call ───────────────────────────────────────────────────

    public async Task<bool> Call(SIPCallDescriptor descriptor, IMediaSession mediaSession)
    {
        AttachMedia(mediaSession);
        var uri = SIPURI.ParseSIPURI(descriptor.Uri);
        var from = SIPUserField.ParseSIPUserField(descriptor.From);
        var to = descriptor.To is null ? new SIPUserField(null, uri, null) : SIPUserField.ParseSIPUserField(descriptor.To);
        var invite = SIPRequest.GetRequest(SIPMethodsEnum.INVITE, uri, new SIPToHeader(to), new SIPFromHeader(from));
        invite.Header.Contact.Add(new SIPContactHeader(null, _transport.GetContactURI(from.URI.User, _outboundProxy)));
        if (descriptor.CustomHeaders is not null) invite.Header.UnknownHeaders.AddRange(descriptor.CustomHeaders);
        invite.Header.ContentType = SdpContentType;
        invite.Body = mediaSession.CreateOffer().ToString();
        _transport.AddDialogHandler(invite.Header.CallId, invite.Header.From.FromTag, OnDialogRequest);

        var response = await SIPAuthenticatedRequest.SendAsync(_transport, _outboundProxy, invite,
            descriptor.AuthUsername ?? descriptor.Username, descriptor.Password,
            r => _pendingInvite = r,
            r => { if (r.StatusCode != 100) ClientCallRinging?.Invoke(r); }).ConfigureAwait(false);
        var sent = _pendingInvite;
        _pendingInvite = null;

        if (response is null || response.StatusCode >= 300)
        {
            _transport.RemoveDialogHandler(invite.Header.CallId, invite.Header.From.FromTag);
            var error = response is null ? "No answer to INVITE" : $"{response.StatusCode} {response.ReasonPhrase}";
            ClientCallFailed?.Invoke(error, response);
            return false;
        }

        Dialogue = SIPDialogue.FromUAC(sent, response);
        await _transport.SendRequestAsync(_outboundProxy, Dialogue.GetInDialogRequest(SIPMethodsEnum.ACK)).ConfigureAwait(false);
        if (_cancelRequested)
        {
            // The answer crossed our CANCEL: end the call that was set up anyway.
            Hangup();
            return false;
        }
        if (response.Body is null || mediaSession.SetRemoteDescription(SdpType.answer, SDP.ParseSDPDescription(response.Body)) != SetDescriptionResultEnum.OK)
        {
            Hangup();
            ClientCallFailed?.Invoke("Unusable SDP answer", response);
            return false;
        }
        await mediaSession.Start().ConfigureAwait(false);
        ClientCallAnswered?.Invoke(response);
        return true;
    }

    /// <summary>Cancels an outgoing call that has not been answered yet.</summary>
    public void Cancel()
    {
        var invite = _pendingInvite;
        if (invite is null || Dialogue is not null) return;
        _cancelRequested = true;
        var cancel = new SIPRequest(SIPMethodsEnum.CANCEL, invite.URI);
        cancel.Header.Vias.Add(invite.Header.Vias[0]);
        cancel.Header.Routes = invite.Header.Routes.ToList();
        cancel.Header.From = invite.Header.From;
        cancel.Header.To = invite.Header.To;
        cancel.Header.CallId = invite.Header.CallId;
        cancel.Header.CSeq = invite.Header.CSeq;
        cancel.Header.CSeqMethod = SIPMethodsEnum.CANCEL;
        _ = _transport.SendTransactionAsync(_outboundProxy, cancel);
    }

    // ── Incoming call ───────────────────────────────────────────────────

    public SIPServerUserAgent AcceptCall(SIPRequest inviteRequest)
    {
        _uas = new SIPServerUserAgent(_transport, inviteRequest);
        _transport.AddDialogHandler(inviteRequest.Header.CallId, _uas.LocalTag, OnDialogRequest);
        _transport.AddDialogHandler(inviteRequest.Header.CallId, "uas", OnDialogRequest);
        _ = _transport.SendResponseAsync(SIPResponse.GetResponse(inviteRequest, SIPResponseStatusCodesEnum.Trying, null));
        return _uas;
    }

    public async Task<bool> Answer(SIPServerUserAgent uas, IMediaSession mediaSession)
    {
        if (uas.IsCancelled) return false;
        AttachMedia(mediaSession);
        var invite = uas.CallRequest;
        if (mediaSession.RemoteDescription is null && invite.Body is not null
            && mediaSession.SetRemoteDescription(SdpType.offer, SDP.ParseSDPDescription(invite.Body)) != SetDescriptionResultEnum.OK)
        {
            uas.Reject(SIPResponseStatusCodesEnum.NotAcceptableHere, null);
            return false;
        }
        var ok = uas.NewResponse(SIPResponseStatusCodesEnum.Ok, null);
        ok.Header.Contact.Add(new SIPContactHeader(null, _transport.GetContactURI(invite.Header.To.ToURI.User, _outboundProxy)));
        ok.Header.ContentType = SdpContentType;
        ok.Body = mediaSession.CreateAnswer().ToString();
        Dialogue = SIPDialogue.FromUAS(invite, uas.LocalTag);
        _transport.RemoveDialogHandler(invite.Header.CallId, "uas");
        await _transport.SendResponseAsync(ok).ConfigureAwait(false);
        await mediaSession.Start().ConfigureAwait(false);
        return true;
    }

    // ── In the dialog ───────────────────────────────────────────────────

    /// <summary>Ends the call: BYE when answered, CANCEL while an outgoing call still rings, a
    /// 486 Busy Here for an incoming call not answered yet.</summary>
    public void Hangup()
    {
        if (Dialogue is null)
        {
            if (_pendingInvite is not null) Cancel();
            else if (_uas is { IsCancelled: false }) _uas.Reject(SIPResponseStatusCodesEnum.BusyHere, null);
            MediaSession?.Close("hangup");
            return;
        }
        var bye = Dialogue.GetInDialogRequest(SIPMethodsEnum.BYE);
        _ = _transport.SendTransactionAsync(_outboundProxy, bye);
        EndDialog("local hangup");
    }

    private void EndDialog(string reason)
    {
        MediaSession?.Close(reason);
        if (Dialogue is not null) _transport.RemoveDialogHandler(Dialogue.CallId, Dialogue.LocalTag);
    }

    public Task PutOnHold()
    {
        MediaSession.SetMediaStreamStatus(MediaStreamStatusEnum.SendOnly);
        return SendReInvite();
    }

    public Task TakeOffHold()
    {
        MediaSession.SetMediaStreamStatus(MediaStreamStatusEnum.SendRecv);
        return SendReInvite();
    }

    /// <summary>Sends a re-INVITE with a fresh offer and applies the answer.</summary>
    public async Task<bool> SendReInvite()
    {
        if (!IsCallActive) return false;
        var reinvite = Dialogue.GetInDialogRequest(SIPMethodsEnum.INVITE);
        reinvite.Header.Contact.Add(new SIPContactHeader(null, _transport.GetContactURI(Dialogue.LocalUserField.URI.User, _outboundProxy)));
        reinvite.Header.ContentType = SdpContentType;
        reinvite.Body = MediaSession.CreateOffer().ToString();
        var response = await _transport.SendTransactionAsync(_outboundProxy, reinvite).ConfigureAwait(false);
        if (response is null || response.StatusCode >= 300) return false;
        var ack = Dialogue.GetInDialogRequest(SIPMethodsEnum.ACK);
        await _transport.SendRequestAsync(_outboundProxy, ack).ConfigureAwait(false);
        return response.Body is not null
            && MediaSession.SetRemoteDescription(SdpType.answer, SDP.ParseSDPDescription(response.Body)) == SetDescriptionResultEnum.OK;
    }

    /// <summary>Sends one DTMF tone (0-9, 10 = *, 11 = #) as RFC 4733 telephone events.</summary>
    public Task SendDtmf(byte tone) => MediaSession.SendDtmf(tone, CancellationToken.None);

    /// <summary>Sends INFO in the dialog (e.g. application/dtmf-relay); true on a 2xx.</summary>
    public async Task<bool> SendInfo(string contentType, string body)
    {
        if (!IsCallActive) return false;
        var info = Dialogue.GetInDialogRequest(SIPMethodsEnum.INFO);
        info.Header.ContentType = contentType;
        info.Body = body;
        var response = await _transport.SendTransactionAsync(_outboundProxy, info).ConfigureAwait(false);
        return response?.StatusCode is >= 200 and < 300;
    }

    /// <summary>Asks the far end to call <paramref name="destination"/>; true once it reports
    /// that call answered.</summary>
    public Task<bool> BlindTransfer(SIPURI destination, TimeSpan timeout, CancellationToken ct) =>
        Refer($"<{destination}>", timeout, ct);

    /// <summary>Asks the far end to call the party of <paramref name="transferee"/> (our other
    /// call), replacing that call (RFC 3891).</summary>
    public Task<bool> AttendedTransfer(SIPDialogue transferee, TimeSpan timeout, CancellationToken ct)
    {
        // To/from tags as the party receiving the Replaces sees them.
        var replaces = Uri.EscapeDataString($"{transferee.CallId};to-tag={transferee.RemoteTag};from-tag={transferee.LocalTag}");
        return Refer($"<{transferee.RemoteUserField.URI}?Replaces={replaces}>", timeout, ct);
    }

    private async Task<bool> Refer(string referTo, TimeSpan timeout, CancellationToken ct)
    {
        if (!IsCallActive) return false;
        var refer = Dialogue.GetInDialogRequest(SIPMethodsEnum.REFER);
        refer.Header.ReferTo = referTo;
        refer.Header.Contact.Add(new SIPContactHeader(null, _transport.GetContactURI(Dialogue.LocalUserField.URI.User, _outboundProxy)));
        refer.Header.UnknownHeaders.Add($"Referred-By: <{Dialogue.LocalUserField.URI}>");
        _transferResult = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
        var response = await _transport.SendTransactionAsync(_outboundProxy, refer, null, ct).ConfigureAwait(false);
        if (response?.StatusCode is not (>= 200 and < 300)) return false;
        var done = await Task.WhenAny(_transferResult.Task, Task.Delay(timeout, ct)).ConfigureAwait(false);
        return done == _transferResult.Task && _transferResult.Task.Result is >= 200 and < 300;
    }

    /// <summary>Tells the party that asked us to transfer how our call to the target goes (a
    /// NOTIFY with a message/sipfrag status line; final at 200 and above).</summary>
    public Task NotifyTransferProgress(SIPResponseStatusCodesEnum status, string reason = null)
    {
        if (Dialogue is null) return Task.CompletedTask;
        var notify = Dialogue.GetInDialogRequest(SIPMethodsEnum.NOTIFY);
        notify.Header.Event = "refer";
        notify.Header.SubscriptionState = (int)status >= 200 ? "terminated;reason=noresource" : "active;expires=60";
        notify.Header.Contact.Add(new SIPContactHeader(null, _transport.GetContactURI(Dialogue.LocalUserField.URI.User, _outboundProxy)));
        notify.Header.ContentType = "message/sipfrag;version=2.0";
        notify.Body = $"SIP/2.0 {(int)status} {reason ?? status.ToString()}\r\n";
        return _transport.SendTransactionAsync(_outboundProxy, notify);
    }

    private async Task OnDialogRequest(SIPRequest request)
    {
        switch (request.Method)
        {
            case SIPMethodsEnum.ACK:
                return;
            case SIPMethodsEnum.CANCEL:
                await Respond(request, SIPResponseStatusCodesEnum.Ok).ConfigureAwait(false);
                if (Dialogue is null && _uas is not null) _uas.Cancelled();
                return;
            case SIPMethodsEnum.BYE:
                await Respond(request, SIPResponseStatusCodesEnum.Ok).ConfigureAwait(false);
                EndDialog("remote hangup");
                OnCallHungup?.Invoke(Dialogue);
                return;
            case SIPMethodsEnum.INVITE:
                await OnReInvite(request).ConfigureAwait(false);
                return;
            case SIPMethodsEnum.INFO:
                await Respond(request, SIPResponseStatusCodesEnum.Ok).ConfigureAwait(false);
                if (request.Header.ContentType?.StartsWith("application/dtmf-relay", StringComparison.OrdinalIgnoreCase) == true)
                    OnDtmfRelay(request.Body);
                return;
            case SIPMethodsEnum.REFER:
                await OnRefer(request).ConfigureAwait(false);
                return;
            case SIPMethodsEnum.NOTIFY:
                await Respond(request, SIPResponseStatusCodesEnum.Ok).ConfigureAwait(false);
                var line = request.Body?.Split('\n')[0].Trim();
                if (line is null) return;
                var parts = line.Split(' ');
                if (parts.Length > 1 && int.TryParse(parts[1], out var code) && code >= 200) _transferResult?.TrySetResult(code);
                return;
            default:
                await Respond(request, SIPResponseStatusCodesEnum.MethodNotAllowed).ConfigureAwait(false);
                return;
        }
    }

    private Task Respond(SIPRequest request, SIPResponseStatusCodesEnum status) =>
        _transport.SendResponseAsync(SIPResponse.GetResponse(request, status, null));

    private async Task OnReInvite(SIPRequest request)
    {
        if (Dialogue is null || MediaSession is null)
        {
            await Respond(request, SIPResponseStatusCodesEnum.CallLegTransactionDoesNotExist).ConfigureAwait(false);
            return;
        }
        if (request.Header.Contact.FirstOrDefault() is { } contact) Dialogue.RemoteTarget = contact.ContactURI;
        if (request.Body is not null)
        {
            var offer = SDP.ParseSDPDescription(request.Body);
            if (MediaSession.SetRemoteDescription(SdpType.offer, offer) != SetDescriptionResultEnum.OK)
            {
                await Respond(request, SIPResponseStatusCodesEnum.NotAcceptableHere).ConfigureAwait(false);
                return;
            }
        }
        var ok = SIPResponse.GetResponse(request, SIPResponseStatusCodesEnum.Ok, null);
        ok.Header.Contact.Add(new SIPContactHeader(null, _transport.GetContactURI(Dialogue.LocalUserField.URI.User, _outboundProxy)));
        ok.Header.ContentType = SdpContentType;
        ok.Body = MediaSession.CreateAnswer().ToString();
        await _transport.SendResponseAsync(ok).ConfigureAwait(false);
    }

    private async Task OnRefer(SIPRequest request)
    {
        SIPURI target = null;
        try { target = SIPUserField.ParseSIPUserField(request.Header.ReferTo ?? "").URI; }
        catch (FormatException) { }
        if (target is null)
        {
            await Respond(request, SIPResponseStatusCodesEnum.BadRequest).ConfigureAwait(false);
            return;
        }
        string replaces = null;
        if (target.Headers?.StartsWith("Replaces=", StringComparison.OrdinalIgnoreCase) == true)
        {
            replaces = Uri.UnescapeDataString(target.Headers["Replaces=".Length..]);
            target.Headers = null;
        }
        var accepted = OnTransferRequested?.Invoke(target, replaces) ?? false;
        await Respond(request, accepted ? SIPResponseStatusCodesEnum.Accepted : SIPResponseStatusCodesEnum.Decline).ConfigureAwait(false);
    }

    private void OnDtmfRelay(string body)
    {
        // Signal=5 / Duration=160 (application/dtmf-relay)
        string signal = null;
        var duration = 0;
        foreach (var line in (body ?? "").Split('\n'))
        {
            var kv = line.Split('=', 2);
            if (kv.Length != 2) continue;
            if (kv[0].Trim().Equals("Signal", StringComparison.OrdinalIgnoreCase)) signal = kv[1].Trim();
            else if (kv[0].Trim().Equals("Duration", StringComparison.OrdinalIgnoreCase)) int.TryParse(kv[1].Trim(), out duration);
        }
        var tone = signal switch
        {
            "*" => (byte)10,
            "#" => (byte)11,
            { Length: 1 } s when char.IsDigit(s[0]) => (byte)(s[0] - '0'),
            _ => (byte?)null
        };
        if (tone is { } t) OnDtmfTone?.Invoke(t, duration);
    }
}

/// <summary>The server side of an incoming INVITE until it is answered, rejected or cancelled.</summary>
public class SIPServerUserAgent
{
    private readonly SIPTransport _transport;

    internal SIPServerUserAgent(SIPTransport transport, SIPRequest invite)
    {
        _transport = transport;
        CallRequest = invite;
    }

    public SIPRequest CallRequest { get; }
    public string LocalTag { get; } = SIPText.NewTag();
    public bool IsCancelled { get; private set; }
    public event Action<SIPServerUserAgent> CallCancelled;

    internal SIPResponse NewResponse(SIPResponseStatusCodesEnum status, string reason)
    {
        var response = SIPResponse.GetResponse(CallRequest, status, reason);
        response.Header.To.ToTag = LocalTag;
        return response;
    }

    /// <summary>Sends a provisional response (180 Ringing, 183 with early media).</summary>
    public void Progress(SIPResponseStatusCodesEnum progressStatus, string reasonPhrase, string[] customHeaders,
        string progressContentType, string progressBody)
    {
        var response = NewResponse(progressStatus, reasonPhrase);
        if (customHeaders is not null) response.Header.UnknownHeaders.AddRange(customHeaders);
        if (progressBody is not null)
        {
            response.Header.ContentType = progressContentType;
            response.Body = progressBody;
        }
        _ = _transport.SendResponseAsync(response);
    }

    public void Reject(SIPResponseStatusCodesEnum status, string reason)
    {
        _ = _transport.SendResponseAsync(NewResponse(status, reason));
        _transport.RemoveDialogHandler(CallRequest.Header.CallId, LocalTag);
        _transport.RemoveDialogHandler(CallRequest.Header.CallId, "uas");
    }

    internal void Cancelled()
    {
        IsCancelled = true;
        Reject(SIPResponseStatusCodesEnum.RequestTerminated, null);
        CallCancelled?.Invoke(this);
    }
}
