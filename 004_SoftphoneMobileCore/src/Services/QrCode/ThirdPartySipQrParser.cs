/*
 * Turns a scanned QR string into a CreateSipAccountRequest, or null when the string fits no
 * supported format. TryParse trims the text and offers it in turn to the scsc/sessiontalk parser,
 * the sip/sips URI parser and the JSON parser, taking the first non-null result. Each parser first
 * checks its own prefix or braces, so at most one does real work. All three apply the same
 * defaults: an empty password when none is given, port 5060, and secure transport only for TLS or
 * WSS, or for the sips scheme. The class holds no state.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using DataModels.ApiModels.SoftPhone;

namespace Softphone.Mobile.Core.Services.QrCode;

/// <summary>
/// Parses QR codes that carry third-party SIP registration credentials.
/// Supports scsc:// , SIP URI (sip:user:pass@host:port) and JSON formats.
/// </summary>
public static class ThirdPartySipQrParser
{
    /// <summary>
    /// Attempt to parse a scanned QR code value into a
    /// <see cref="CreateSipAccountRequest"/>.  Returns <c>null</c> when the
    /// text does not look like any supported SIP credential format.
    /// </summary>
    public static CreateSipAccountRequest? TryParse(string? scanResult)
    {
        // Null, empty or whitespace-only input returns null before any parser runs.
        if (string.IsNullOrWhiteSpace(scanResult))
            return null;

        var text = scanResult.Trim();

        // The first non-null result wins; since each parser checks its own prefix or braces first,
        // at most one of them can match.
        return TryParseScsc(text)
            ?? TryParseSipUri(text)
            ?? TryParseJson(text);
    }

    /// <summary>
    /// Whether this QR is recognizable as a beacon provisioning link, even if
    /// it can't be parsed into full credentials.
    /// </summary>
    public static bool LooksLikeBeaconProvisioningQr(string? scanResult) =>
        BeaconProvisioningUri.LooksLikeProvisioningLink(scanResult);

    // -------------------------------------------------------------------------
    // Format: scsc://user=x&pass=y&domain=z[:port]  (SCSC / SIPConnect / SessionTalk)
    // -------------------------------------------------------------------------
    private static CreateSipAccountRequest? TryParseScsc(string text)
    {
        if (!text.StartsWith("scsc://", StringComparison.OrdinalIgnoreCase) && 
            !text.StartsWith("sessiontalk://", StringComparison.OrdinalIgnoreCase))
            return null;

        // Strip scheme
        var body = text[(text.IndexOf("://", StringComparison.Ordinal) + 3)..];

        // Pairs may be separated by '&' or ';'; empty pieces from doubled separators are dropped.
        var pairs = body.Split(['&', ';'], StringSplitOptions.RemoveEmptyEntries);
        // Keys match regardless of case, so User=, USER= and user= all count.
        var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var pair in pairs)
        {
            var idx = pair.IndexOf('=');
            // A piece with no '=' or with '=' first is skipped, and a repeated key keeps its last
            // value. Only values are URL-unescaped, so %40 in a value becomes '@'.
            if (idx > 0)
                dict[pair[..idx]] = Uri.UnescapeDataString(pair[(idx + 1)..]);
        }

        // The first alias present wins even if its value is empty: user= together with u=alice
        // yields an empty user, and the parse then returns null below.
        var user = dict.GetValueOrDefault("user") ?? dict.GetValueOrDefault("u") ?? dict.GetValueOrDefault("username");
        var pass = dict.GetValueOrDefault("pass") ?? dict.GetValueOrDefault("p") ?? dict.GetValueOrDefault("password");
        var domain = dict.GetValueOrDefault("domain") ?? dict.GetValueOrDefault("d") ?? dict.GetValueOrDefault("host") ?? dict.GetValueOrDefault("proxy");

        // User and domain are required; a missing password becomes an empty string.
        if (string.IsNullOrWhiteSpace(user) || string.IsNullOrWhiteSpace(domain))
            return null;

        // A ":port" suffix on the domain is split off and used when no "port" key is given.
        var domainPort = 0;
        var domainColon = domain.IndexOf(':');
        // A colon at position 0 is ignored. For domain=pbx.example.com:5080 the domain becomes
        // pbx.example.com and domainPort 5080; a non-numeric suffix leaves domainPort at 0.
        if (domainColon > 0)
        {
            int.TryParse(domain[(domainColon + 1)..], out domainPort);
            domain = domain[..domainColon];
        }

        // Port priority is a positive port key, then the domain suffix, then 5060. With port=abc
        // and domain=host:5080, TryParse gives 0, so 5080 is used.
        int.TryParse(dict.GetValueOrDefault("port"), out var port);
        if (port <= 0) port = domainPort;
        if (port <= 0) port = 5060;

        // Transport defaults to UDP; only TLS or WSS (in any case) mark the account secure, so TCP
        // does not.
        var transport = (dict.GetValueOrDefault("transport") ?? "UDP").ToUpperInvariant();

        // A name key sets both the account and display name; otherwise they become user@domain and
        // user.
        return new CreateSipAccountRequest
        {
            AccountName      = dict.GetValueOrDefault("name") ?? $"{user}@{domain}",
            OutboundDisplayName = dict.GetValueOrDefault("name") ?? user,
            Username         = user,
            Password         = pass ?? string.Empty,
            Domain           = domain,
            ProxyPort        = port,
            UseSecureTransport = transport is "TLS" or "WSS",
        };
    }

    // -------------------------------------------------------------------------
    // Format: sip:user:pass@domain:port  (RFC 3261 SIP URI with optional params)
    // -------------------------------------------------------------------------
    private static CreateSipAccountRequest? TryParseSipUri(string text)
    {
        if (!text.StartsWith("sip:", StringComparison.OrdinalIgnoreCase) &&
            !text.StartsWith("sips:", StringComparison.OrdinalIgnoreCase))
            return null;

        // The sips scheme alone makes the account secure, whatever transport parameter follows.
        var isSecure = text.StartsWith("sips:", StringComparison.OrdinalIgnoreCase);
        // The first colon ends the scheme, so the rest starts at the user part.
        var body = text[(text.IndexOf(':') + 1)..]; // strip scheme

        // Strip URI parameters (;param=value)
        var paramSep = body.IndexOf(';');
        // Everything after the first ';' is treated as parameters:
        // sip:alice:pw@host:5080;transport=tls gives paramStr transport=tls.
        var paramStr = paramSep >= 0 ? body[(paramSep + 1)..] : string.Empty;
        var uri = paramSep >= 0 ? body[..paramSep] : body;

        // Split user:pass@host:port
        var atIdx = uri.IndexOf('@');
        // No '@', or an '@' at the start (empty user info), rejects the text, so a bare sip:host
        // isn't accepted.
        if (atIdx <= 0) return null;

        var userInfo = uri[..atIdx];
        var hostPart = uri[(atIdx + 1)..];

        string user, pass;
        // Only the first colon splits user from password, so a password may itself contain ':'.
        // Both parts are URL-unescaped.
        var colonIdx = userInfo.IndexOf(':');
        if (colonIdx >= 0)
        {
            user = Uri.UnescapeDataString(userInfo[..colonIdx]);
            pass = Uri.UnescapeDataString(userInfo[(colonIdx + 1)..]);
        }
        else
        {
            user = Uri.UnescapeDataString(userInfo);
            // No password was given; it becomes an empty string in the request.
            pass = null!;
        }

        string domain = hostPart;
        int port = 5060;
        var portIdx = hostPart.IndexOf(':');
        // A host with no colon stays on 5060, and a suffix that isn't a positive number, such as
        // host:abc, also falls back to 5060.
        if (portIdx > 0)
        {
            domain = hostPart[..portIdx];
            int.TryParse(hostPart[(portIdx + 1)..], out port);
            if (port <= 0) port = 5060;
        }

        var transport = "UDP";
        if (!string.IsNullOrEmpty(paramStr))
        {
            // If transport appears more than once the last value wins; other parameters are
            // ignored.
            foreach (var p in paramStr.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                var eq = p.IndexOf('=');
                if (eq > 0 && p[..eq].Equals("transport", StringComparison.OrdinalIgnoreCase))
                    transport = p[(eq + 1)..].ToUpperInvariant();
            }
        }

        return new CreateSipAccountRequest
        {
            AccountName          = $"{user}@{domain}",
            OutboundDisplayName  = user,
            Username             = user,
            Password             = pass ?? string.Empty,
            Domain               = domain,
            ProxyPort            = port,
            UseSecureTransport   = isSecure || transport is "TLS" or "WSS",
        };
    }

    // -------------------------------------------------------------------------
    // Format: JSON  { "username":"x", "password":"y", "domain":"z", "port":N }
    // -------------------------------------------------------------------------
    private static CreateSipAccountRequest? TryParseJson(string text)
    {
        // The text was already trimmed, so this requires outer braces; a successful parse then has
        // an object root, which TryGetProperty needs.
        if (text.Length < 2 || text[0] != '{' || text[^1] != '}')
            return null;

        try
        {
            // The using disposes the JsonDocument, which holds pooled buffers, once the request is
            // built.
            using var doc = JsonDocument.Parse(text);
            var root = doc.RootElement;

            // Returns the first listed key that exists with a string value. Names match
            // case-sensitively, and a numeric username is skipped, not converted.
            static string? GetStr(JsonElement el, params string[] keys)
            {
                foreach (var k in keys)
                    if (el.TryGetProperty(k, out var v) && v.ValueKind == JsonValueKind.String)
                        return v.GetString();
                return null;
            }

            var user   = GetStr(root, "username", "user", "authUser", "sipUser");
            var pass   = GetStr(root, "password", "pass", "sipPassword");
            var domain = GetStr(root, "domain", "host", "server", "sipDomain");

            if (string.IsNullOrWhiteSpace(user) || string.IsNullOrWhiteSpace(domain))
                return null;

            // displayName, then name, then the username fills both the account and display name.
            var name   = GetStr(root, "displayName", "name") ?? user;
            var port   = 5060;
            // Only a JSON number that fits Int32 replaces 5060; a quoted "5080" or 5060.5 is
            // ignored.
            if (root.TryGetProperty("port", out var portEl) && portEl.ValueKind == JsonValueKind.Number && portEl.TryGetInt32(out var p))
                port = p;

            var transport = (GetStr(root, "transport") ?? "UDP").ToUpperInvariant();

            return new CreateSipAccountRequest
            {
                AccountName         = name,
                OutboundDisplayName = name,
                Username            = user,
                Password            = pass ?? string.Empty,
                Domain              = domain,
                ProxyPort           = port,
                UseSecureTransport  = transport is "TLS" or "WSS",
            };
        }
        catch (JsonException)
        {
            // Malformed JSON yields null, like any other unrecognized text, rather than an
            // exception.
            return null;
        }
    }
}
