// Stands in for SIPSorcery.SIP's basic types: enums, SIPEndPoint, SIPParameters, SIPURI and the
// name-addr form (SIPUserField) used by From, To, Contact and Refer-To.
using System.Net;
using System.Text;

namespace SIPSorcery.SIP;

/// <summary>
/// Unlike SIPSorcery's enum, this one has no sctp member.
/// </summary>
public enum SIPProtocolsEnum
{
    udp,
    tcp,
    tls,
    ws,
    wss
}

/// <summary>
/// SIPSorcery's enum has more methods than listed here, such as PRACK and PUBLISH.
/// </summary>
public enum SIPMethodsEnum
{
    NONE,
    UNKNOWN,
    REGISTER,
    INVITE,
    ACK,
    BYE,
    CANCEL,
    OPTIONS,
    INFO,
    REFER,
    NOTIFY,
    SUBSCRIBE,
    MESSAGE,
    UPDATE
}

/// <summary>
/// This holds only some of the status codes that SIPSorcery names. Casting any other code, for
/// example 302, gives an enum value with no name, so its ToString shows the bare number.
/// </summary>
public enum SIPResponseStatusCodesEnum
{
    None = 0,
    Trying = 100,
    Ringing = 180,
    SessionProgress = 183,
    Ok = 200,
    Accepted = 202,
    BadRequest = 400,
    Unauthorised = 401,
    Forbidden = 403,
    NotFound = 404,
    MethodNotAllowed = 405,
    ProxyAuthenticationRequired = 407,
    RequestTimeout = 408,
    TemporarilyUnavailable = 480,
    CallLegTransactionDoesNotExist = 481,
    BusyHere = 486,
    RequestTerminated = 487,
    NotAcceptableHere = 488,
    InternalServerError = 500,
    ServiceUnavailable = 503,
    Decline = 603
}

public enum SIPEventPackagesEnum
{
    None,
    MessageSummary,
    Refer
}

public enum SIPCallDirection
{
    None,
    In,
    Out
}

public static class SIPEventPackageNames
{
    public static string ToHeader(SIPEventPackagesEnum package) => package switch
    {
        SIPEventPackagesEnum.MessageSummary => "message-summary",
        SIPEventPackagesEnum.Refer => "refer",
        _ => package.ToString().ToLowerInvariant()
    };
}

/// <summary>Where a SIP message goes to or came from: protocol, address, port and the channel
/// and connection that carry it.</summary>
public class SIPEndPoint
{
    public SIPProtocolsEnum Protocol { get; }
    public IPAddress Address { get; }
    public int Port { get; }
    public string ChannelID { get; }
    public string ConnectionID { get; }

    public SIPEndPoint(SIPProtocolsEnum protocol, IPAddress address, int port, string channelID = null, string connectionID = null)
    {
        Protocol = protocol;
        Address = address;
        Port = port;
        ChannelID = channelID;
        ConnectionID = connectionID;
    }

    public override string ToString() => $"{Protocol}:{Address}:{Port}";
}

/// <summary>A ";name=value" list, as on URIs and header values. Names keep their order.</summary>
public class SIPParameters
{
    private readonly List<KeyValuePair<string, string>> _items = new();

    public SIPParameters(string paramString = null)
    {
        if (string.IsNullOrWhiteSpace(paramString)) return;
        foreach (var part in SIPText.SplitOutsideQuotes(paramString.Trim().TrimStart(';'), ';'))
        {
            var p = part.Trim();
            if (p.Length == 0) continue;
            var eq = p.IndexOf('=');
            _items.Add(eq < 0 ? new(p, null) : new(p[..eq].Trim(), p[(eq + 1)..].Trim()));
        }
    }

    public string Get(string name) =>
        _items.FirstOrDefault(i => string.Equals(i.Key, name, StringComparison.OrdinalIgnoreCase)).Value;

    /// <summary>Replaces the value of a parameter, or adds it at the end.</summary>
    public void Set(string name, string value)
    {
        var idx = _items.FindIndex(i => string.Equals(i.Key, name, StringComparison.OrdinalIgnoreCase));
        if (idx >= 0) _items[idx] = new(name, value);
        else _items.Add(new(name, value));
    }

    public override string ToString()
    {
        var sb = new StringBuilder();
        foreach (var (k, v) in _items)
            sb.Append(';').Append(k).Append(v is null ? "" : "=" + v);
        return sb.ToString();
    }
}

/// <summary>A sip: or sips: URI. Host keeps any ":port".</summary>
public class SIPURI
{
    public string Scheme { get; set; } = "sip";
    public string User { get; set; }
    public string Host { get; set; }
    public SIPParameters Parameters { get; }
    /// <summary>The "?name=value" part, kept as written (Refer-To carries Replaces here).</summary>
    public string Headers { get; set; }

    public SIPURI(string user, string host, string paramsAndHeaders, string scheme = "sip")
    {
        User = string.IsNullOrEmpty(user) ? null : user;
        Host = host;
        Scheme = scheme;
        var q = paramsAndHeaders?.IndexOf('?') ?? -1;
        if (q >= 0)
        {
            Headers = paramsAndHeaders[(q + 1)..];
            paramsAndHeaders = paramsAndHeaders[..q];
        }
        Parameters = new SIPParameters(paramsAndHeaders);
    }

    public static SIPURI ParseSIPURI(string uri)
    {
        if (string.IsNullOrWhiteSpace(uri))
            throw new FormatException("Empty SIP URI");
        var s = uri.Trim().Trim('<', '>');
        var colon = s.IndexOf(':');
        if (colon < 0) throw new FormatException($"No scheme in SIP URI: {uri}");
        var scheme = s[..colon].ToLowerInvariant();
        if (scheme != "sip" && scheme != "sips") throw new FormatException($"Not a SIP URI: {uri}");
        var rest = s[(colon + 1)..];
        var at = rest.LastIndexOf('@', rest.IndexOfAny(new[] { ';', '?' }) is var e and >= 0 ? e : rest.Length - 1);
        string user = null;
        if (at >= 0)
        {
            user = rest[..at];
            rest = rest[(at + 1)..];
        }
        var cut = rest.IndexOfAny(new[] { ';', '?' });
        var host = cut < 0 ? rest : rest[..cut];
        if (host.Length == 0) throw new FormatException($"No host in SIP URI: {uri}");
        return new SIPURI(user, host, cut < 0 ? null : rest[cut..], scheme);
    }

    public override string ToString() =>
        $"{Scheme}:{(User is null ? "" : User + "@")}{Host}{Parameters}{(string.IsNullOrEmpty(Headers) ? "" : "?" + Headers)}";
}

/// <summary>name-addr with header parameters: "Name" &lt;sip:user@host;uriparam&gt;;tag=x.</summary>
public class SIPUserField
{
    public string Name { get; set; }
    public SIPURI URI { get; set; }
    public SIPParameters Parameters { get; }

    public SIPUserField(string name, SIPURI uri, string paramString)
    {
        Name = name;
        URI = uri;
        Parameters = new SIPParameters(paramString);
    }

    public static SIPUserField ParseSIPUserField(string value)
    {
        var v = value.Trim();
        string name = null;
        var lt = SIPText.IndexOfOutsideQuotes(v, '<');
        if (lt >= 0)
        {
            name = v[..lt].Trim().Trim('"');
            var gt = v.IndexOf('>', lt);
            var uri = SIPURI.ParseSIPURI(v[(lt + 1)..gt]);
            return new SIPUserField(string.IsNullOrEmpty(name) ? null : name, uri, v[(gt + 1)..]);
        }
        // Without angle brackets, parameters after the URI belong to the header.
        var semi = v.IndexOf(';');
        return new SIPUserField(null, SIPURI.ParseSIPURI(semi < 0 ? v : v[..semi]), semi < 0 ? null : v[semi..]);
    }

    public override string ToString() =>
        $"{(string.IsNullOrEmpty(Name) ? "" : $"\"{Name}\" ")}<{URI}>{Parameters}";
}

internal static class SIPText
{
    public static int IndexOfOutsideQuotes(string s, char c)
    {
        var quoted = false;
        for (var i = 0; i < s.Length; i++)
        {
            if (s[i] == '"') quoted = !quoted;
            else if (s[i] == c && !quoted) return i;
        }
        return -1;
    }

    /// <summary>Splits on a separator that is outside quotes and angle brackets.</summary>
    public static List<string> SplitOutsideQuotes(string s, char sep)
    {
        var parts = new List<string>();
        var quoted = false;
        var angle = 0;
        var start = 0;
        for (var i = 0; i < s.Length; i++)
        {
            var c = s[i];
            if (c == '"') quoted = !quoted;
            else if (!quoted && c == '<') angle++;
            else if (!quoted && c == '>') angle--;
            else if (!quoted && angle == 0 && c == sep)
            {
                parts.Add(s[start..i]);
                start = i + 1;
            }
        }
        parts.Add(s[start..]);
        return parts;
    }

    public static string NewTag() => Guid.NewGuid().ToString("N")[..10];
    public static string NewBranch() => "z9hG4bK" + Guid.NewGuid().ToString("N")[..16];
    public static string NewCallId() => Guid.NewGuid().ToString("N");
}
