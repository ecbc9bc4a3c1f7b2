using Microsoft.Extensions.Logging;
using SIPSorcery.Net;
using Softphone.Shared.Models;
using Softphone.Shared.Services.Interfaces;

namespace Softphone.Shared.Services.Rtp;

/// <summary>
/// Builds the ICE server list handed to <see cref="SIPSorcery.Net.RTCPeerConnection"/> from a
/// server-provisioned <see cref="SipMediaServicesInfo"/> block. STUN entries resolve inline;
/// TURN entries go through <see cref="ITurnCredentialService"/>, which supplies the
/// credential. Centralised so every dial site refreshes creds in the
/// same place — no per-call sites that might forget to fetch the matching credential.
/// </summary>
public sealed class IceServerProvider(ITurnCredentialService turnCredentials, ILogger<IceServerProvider>? logger = null)
{
    private readonly ITurnCredentialService _turnCredentials = turnCredentials;
    private readonly ILogger<IceServerProvider>? _logger = logger;

    /// <summary>
    /// Produces the current ICE server list for <paramref name="account"/>, fetching a
    /// TURN credential if configured. STUN entries pass through unchanged.
    /// Returns an empty list when the account has no media-services block yet.
    /// </summary>
    public async Task<List<RTCIceServer>> BuildAsync(SipAccount account, CancellationToken cancellationToken = default)
    {
        var servers = new List<RTCIceServer>();
        var media = account.MediaServices;
        if (media is null)
        {
            return servers;
        }

        // A null or whitespace STUN entry is skipped rather than handed to the peer connection as
        // an empty URL.
        foreach (var stun in media.Stun)
        {
            if (!string.IsNullOrWhiteSpace(stun))
            {
                servers.Add(new RTCIceServer { urls = stun });
            }
        }

        // STUN entries are already in the list, so a missing TURN credential still returns a
        // usable STUN-only list.
        var turn = await _turnCredentials.GetAsync(media, cancellationToken);
        if (turn is null)
        {
            _logger?.LogDebug("[ICE] No TURN credentials for {Account} — relay disabled", account.Username);
            return servers;
        }

        // Non-standard fields (username/credential) per SIPSorcery.Net.RTCIceServer.
        servers.Add(new RTCIceServer
        {
            urls = string.Join(",", turn.Urls),
            username = turn.Username,
            credential = turn.Password,
            credentialType = RTCIceCredentialType.password
        });

        // The log records counts and the username only; the TURN password never reaches the log.
        _logger?.LogInformation("[ICE] {Account}: STUN={StunCount}, TURN URLs={TurnCount}",
            account.Username, media.Stun.Count, turn.Urls.Count);

        return servers;
    }

    /// <summary>Drops any cached TURN credential for this account; next <see cref="BuildAsync"/> re-mints.</summary>
    public void Invalidate(SipAccount account)
    {
        // Without a media-services block or endpoint there is nothing cached to drop, so the call
        // does nothing.
        var endpoint = account.MediaServices?.TurnCredentialEndpoint;
        if (!string.IsNullOrWhiteSpace(endpoint))
        {
            _turnCredentials.Invalidate(endpoint);
        }
    }
}
