// Stands in for SIPSorcery.SIP's messages: SIPHeader, SIPRequest, SIPResponse, their parsing and
// building, SIPMessageBuffer (framing of a byte stream) and digest authentication (RFC 2617).
using System.Security.Cryptography;
using System.Text;

namespace SIPSorcery.SIP;

public class SIPFromHeader
{
    public SIPUserField UserField { get; }
    public SIPFromHeader(SIPUserField field) => UserField = field;
    public string FromName => UserField.Name;
    public SIPURI FromURI => UserField.URI;
    public string FromTag
    {
        get => UserField.Parameters.Get("tag");
        set => UserField.Parameters.Set("tag", value);
    }
    public override string ToString() => UserField.ToString();
}

public class SIPToHeader
{
    public SIPUserField UserField { get; }
    public SIPToHeader(SIPUserField field) => UserField = field;
    public string ToName => UserField.Name;
    public SIPURI ToURI => UserField.URI;
    public string ToTag
    {
        get => UserField.Parameters.Get("tag");
        set => UserField.Parameters.Set("tag", value);
    }
    public override string ToString() => UserField.ToString();
}

public class SIPContactHeader
{
    public string ContactName { get; set; }
    public SIPURI ContactURI { get; set; }
    public SIPParameters ContactParameters { get; }

    public SIPContactHeader(string name, SIPURI uri, string paramString = null)
    {
        ContactName = name;
        ContactURI = uri;
        ContactParameters = new SIPParameters(paramString);
    }

    public override string ToString() => new SIPUserField(ContactName, ContactURI, ContactParameters.ToString()).ToString();
}

public class SIPViaHeader
{
    public string Transport { get; set; }
    public string Host { get; set; }
    public SIPParameters Parameters { get; }
    public string Branch => Parameters.Get("branch");

    public SIPViaHeader(string transport, string host, string branch)
    {
        Transport = transport;
        Host = host;
        Parameters = new SIPParameters($";branch={branch};rport");
    }

    private SIPViaHeader(string transport, string host, SIPParameters p)
    {
        Transport = transport;
        Host = host;
        Parameters = p;
    }

    public static SIPViaHeader Parse(string value)
    {
        // SIP/2.0/WSS host:port;params
        var v = value.Trim();
        // Host keeps the whole "host:port" text here, whereas SIPSorcery's SIPViaHeader holds Host
        // and Port as separate properties.
        var sp = v.IndexOf(' ');
        var proto = v[..sp].Split('/').Last();
        var rest = v[(sp + 1)..].Trim();
        var semi = rest.IndexOf(';');
        return new SIPViaHeader(proto, semi < 0 ? rest : rest[..semi], new SIPParameters(semi < 0 ? null : rest[semi..]));
    }

    public override string ToString() => $"SIP/2.0/{Transport} {Host}{Parameters}";
}

/// <summary>WWW-Authenticate / Proxy-Authenticate / Authorization / Proxy-Authorization values.</summary>
public class SIPAuthenticationHeader
{
    public string HeaderName { get; }
    public Dictionary<string, string> Fields { get; } = new(StringComparer.OrdinalIgnoreCase);

    public SIPAuthenticationHeader(string headerName) => HeaderName = headerName;

    public static SIPAuthenticationHeader Parse(string headerName, string value)
    {
        var h = new SIPAuthenticationHeader(headerName);
        var v = value.Trim();
        if (v.StartsWith("Digest", StringComparison.OrdinalIgnoreCase)) v = v[6..];
        foreach (var part in SIPText.SplitOutsideQuotes(v, ','))
        {
            var eq = part.IndexOf('=');
            if (eq > 0) h.Fields[part[..eq].Trim()] = part[(eq + 1)..].Trim().Trim('"');
        }
        return h;
    }

    public override string ToString()
    {
        // qop, nc and algorithm are tokens; the rest are quoted strings.
        var unquoted = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "qop", "nc", "algorithm" };
        return "Digest " + string.Join(",", Fields.Select(f => unquoted.Contains(f.Key) ? $"{f.Key}={f.Value}" : $"{f.Key}=\"{f.Value}\""));
    }
}

public class SIPHeader
{
    public List<SIPViaHeader> Vias { get; set; } = new();
    public SIPFromHeader From { get; set; }
    public SIPToHeader To { get; set; }
    public string CallId { get; set; }
    public int CSeq { get; set; }
    public SIPMethodsEnum CSeqMethod { get; set; }
    public List<SIPContactHeader> Contact { get; set; } = new();
    public int MaxForwards { get; set; } = 70;
    public List<string> Routes { get; set; } = new();
    public List<string> RecordRoutes { get; set; } = new();
    public string ContentType { get; set; }
    public int ContentLength { get; set; }
    public int Expires { get; set; } = -1;
    public string UserAgent { get; set; }
    public string Event { get; set; }
    public string SubscriptionState { get; set; }
    public string ReferTo { get; set; }
    public List<SIPAuthenticationHeader> AuthenticationHeaders { get; } = new();
    /// <summary>Every other header, as "Name: value".</summary>
    public List<string> UnknownHeaders { get; set; } = new();

    private static readonly Dictionary<string, string> Compact = new(StringComparer.OrdinalIgnoreCase)
    {
        ["v"] = "Via", ["f"] = "From", ["t"] = "To", ["i"] = "Call-ID", ["m"] = "Contact", ["l"] = "Content-Length",
        ["c"] = "Content-Type", ["o"] = "Event", ["r"] = "Refer-To", ["k"] = "Supported"
    };

    private static readonly string[] AuthNames = { "WWW-Authenticate", "Proxy-Authenticate", "Authorization", "Proxy-Authorization" };

    public static SIPHeader ParseSIPHeaders(IEnumerable<string> lines)
    {
        var h = new SIPHeader();
        foreach (var line in lines)
        {
            var colon = line.IndexOf(':');
            if (colon <= 0) continue;
            var name = line[..colon].Trim();
            if (Compact.TryGetValue(name, out var full)) name = full;
            var value = line[(colon + 1)..].Trim();
            switch (name.ToLowerInvariant())
            {
                case "via":
                    h.Vias.AddRange(SIPText.SplitOutsideQuotes(value, ',').Select(SIPViaHeader.Parse));
                    break;
                case "from": h.From = new SIPFromHeader(SIPUserField.ParseSIPUserField(value)); break;
                case "to": h.To = new SIPToHeader(SIPUserField.ParseSIPUserField(value)); break;
                case "call-id": h.CallId = value; break;
                case "cseq":
                    var cs = value.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    h.CSeq = int.Parse(cs[0]);
                    h.CSeqMethod = SIPMessageBase.ParseMethod(cs[1]);
                    break;
                case "contact":
                    if (value == "*") break;
                    foreach (var c in SIPText.SplitOutsideQuotes(value, ','))
                    {
                        var f = SIPUserField.ParseSIPUserField(c);
                        h.Contact.Add(new SIPContactHeader(f.Name, f.URI, f.Parameters.ToString()));
                    }
                    break;
                case "max-forwards": h.MaxForwards = int.Parse(value); break;
                case "route": h.Routes.AddRange(SIPText.SplitOutsideQuotes(value, ',').Select(r => r.Trim())); break;
                case "record-route": h.RecordRoutes.AddRange(SIPText.SplitOutsideQuotes(value, ',').Select(r => r.Trim())); break;
                case "content-type": h.ContentType = value; break;
                case "content-length": h.ContentLength = int.Parse(value); break;
                case "expires": h.Expires = int.Parse(value); break;
                case "user-agent": h.UserAgent = value; break;
                case "event": h.Event = value; break;
                case "subscription-state": h.SubscriptionState = value; break;
                case "refer-to": h.ReferTo = value; break;
                default:
                    var auth = AuthNames.FirstOrDefault(a => a.Equals(name, StringComparison.OrdinalIgnoreCase));
                    if (auth is not null) h.AuthenticationHeaders.Add(SIPAuthenticationHeader.Parse(auth, value));
                    else h.UnknownHeaders.Add($"{name}: {value}");
                    break;
            }
        }
        return h;
    }

    public override string ToString()
    {
        var sb = new StringBuilder();
        void Add(string name, object value) { if (value is not null) sb.Append(name).Append(": ").Append(value).Append("\r\n"); }
        foreach (var v in Vias) Add("Via", v);
        foreach (var r in Routes) Add("Route", r);
        foreach (var r in RecordRoutes) Add("Record-Route", r);
        Add("From", From);
        Add("To", To);
        Add("Call-ID", CallId);
        Add("CSeq", $"{CSeq} {CSeqMethod}");
        Add("Max-Forwards", MaxForwards);
        if (Contact.Count > 0) Add("Contact", string.Join(",", Contact));
        if (Expires >= 0) Add("Expires", Expires);
        Add("User-Agent", UserAgent);
        Add("Event", Event);
        Add("Subscription-State", SubscriptionState);
        Add("Refer-To", ReferTo);
        foreach (var a in AuthenticationHeaders) Add(a.HeaderName, a);
        foreach (var u in UnknownHeaders) sb.Append(u).Append("\r\n");
        Add("Content-Type", ContentType);
        Add("Content-Length", ContentLength);
        return sb.ToString();
    }
}

public abstract class SIPMessageBase
{
    public SIPHeader Header { get; set; } = new();
    public string Body { get; set; }
    /// <summary>Set on received messages: the endpoints it travelled between.</summary>
    public SIPEndPoint LocalSIPEndPoint { get; set; }
    public SIPEndPoint RemoteSIPEndPoint { get; set; }

    protected abstract string FirstLine { get; }

    public static SIPMethodsEnum ParseMethod(string s) =>
        Enum.TryParse<SIPMethodsEnum>(s, true, out var m) ? m : SIPMethodsEnum.UNKNOWN;

    public override string ToString()
    {
        var body = Body ?? "";
        Header.ContentLength = Encoding.UTF8.GetByteCount(body);
        return FirstLine + "\r\n" + Header + "\r\n" + body;
    }

    /// <summary>Parses a request or a response from one complete message.</summary>
    public static SIPMessageBase Parse(string text)
    {
        var split = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
        var head = split < 0 ? text : text[..split];
        var body = split < 0 ? null : text[(split + 4)..];
        // Unfold continuation lines.
        var lines = head.Replace("\r\n ", " ").Replace("\r\n\t", " ").Split("\r\n");
        var first = lines[0].Split(' ', 3);
        SIPMessageBase msg = first[0].StartsWith("SIP/", StringComparison.Ordinal)
            ? new SIPResponse(int.Parse(first[1]), first.Length > 2 ? first[2] : "")
            : new SIPRequest(ParseMethod(first[0]), SIPURI.ParseSIPURI(first[1]));
        msg.Header = SIPHeader.ParseSIPHeaders(lines.Skip(1));
        msg.Body = string.IsNullOrEmpty(body) ? null : body;
        return msg;
    }
}

public class SIPRequest : SIPMessageBase
{
    public SIPMethodsEnum Method { get; }
    public SIPURI URI { get; set; }

    public SIPRequest(SIPMethodsEnum method, SIPURI uri)
    {
        Method = method;
        URI = uri;
    }

    protected override string FirstLine => $"{Method} {URI} SIP/2.0";

    /// <summary>A new out-of-dialog request with fresh Call-ID, From tag and CSeq 1.</summary>
    public static SIPRequest GetRequest(SIPMethodsEnum method, SIPURI uri, SIPToHeader to, SIPFromHeader from)
    {
        var req = new SIPRequest(method, uri);
        from.FromTag ??= SIPText.NewTag();
        req.Header.From = from;
        req.Header.To = to;
        req.Header.CallId = SIPText.NewCallId();
        req.Header.CSeq = 1;
        req.Header.CSeqMethod = method;
        return req;
    }

    /// <summary>The same request again, as a new transaction with the next CSeq.</summary>
    public SIPRequest Copy()
    {
        // The round trip through Parse gives a copy with its Vias cleared and CSeq raised by one,
        // unlike SIPSorcery's Copy, which duplicates the request as it is, with the same Vias and
        // CSeq.
        var copy = (SIPRequest)Parse(ToString());
        copy.Header.Vias.Clear();
        copy.Header.CSeq++;
        return copy;
    }
}

public class SIPResponse : SIPMessageBase
{
    public int StatusCode { get; }
    public string ReasonPhrase { get; set; }
    public SIPResponseStatusCodesEnum Status => (SIPResponseStatusCodesEnum)StatusCode;

    public SIPResponse(int statusCode, string reason)
    {
        StatusCode = statusCode;
        ReasonPhrase = reason;
    }

    protected override string FirstLine => $"SIP/2.0 {StatusCode} {ReasonPhrase}";

    /// <summary>A response to a request: Vias, From, To, Call-ID and CSeq copied from it.</summary>
    public static SIPResponse GetResponse(SIPRequest req, SIPResponseStatusCodesEnum status, string reason)
    {
        var resp = new SIPResponse((int)status, reason ?? status.ToString())
        {
            LocalSIPEndPoint = req.LocalSIPEndPoint,
            RemoteSIPEndPoint = req.RemoteSIPEndPoint
        };
        resp.Header.Vias = req.Header.Vias.ToList();
        resp.Header.From = req.Header.From;
        resp.Header.To = new SIPToHeader(SIPUserField.ParseSIPUserField(req.Header.To.ToString()));
        resp.Header.CallId = req.Header.CallId;
        resp.Header.CSeq = req.Header.CSeq;
        resp.Header.CSeqMethod = req.Header.CSeqMethod;
        if ((int)status >= 180 && (int)status < 300) resp.Header.RecordRoutes = req.Header.RecordRoutes.ToList();
        return resp;
    }
}

public static class SIPMessageBuffer
{
    private static readonly byte[] HeaderEnd = "\r\n\r\n"u8.ToArray();

    /// <summary>
    /// Returns the first complete SIP message in buffer[start..end) (headers and the body its
    /// Content-Length gives), or null while it is incomplete. Leading CR/LF keep-alives are
    /// skipped and counted in <paramref name="skipped"/>.
    /// </summary>
    public static byte[] ParseSIPMessageFromStream(byte[] buffer, int start, int end, Encoding encoding, out int skipped)
    {
        skipped = 0;
        while (start + skipped < end && (buffer[start + skipped] == '\r' || buffer[start + skipped] == '\n'))
            skipped++;
        var from = start + skipped;
        var headEnd = buffer.AsSpan(from, end - from).IndexOf(HeaderEnd);
        if (headEnd < 0) return null;
        var head = encoding.GetString(buffer, from, headEnd);
        var contentLength = 0;
        foreach (var line in head.Split("\r\n"))
        {
            var colon = line.IndexOf(':');
            if (colon < 0) continue;
            var name = line[..colon].Trim();
            if (name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase) || name.Equals("l", StringComparison.OrdinalIgnoreCase))
                int.TryParse(line[(colon + 1)..].Trim(), out contentLength);
        }
        var total = headEnd + HeaderEnd.Length + contentLength;
        if (from + total > end) return null;
        return buffer.AsSpan(from, total).ToArray();
    }
}

/// <summary>Digest answers to WWW-/Proxy-Authenticate challenges (MD5, qop=auth or none).</summary>
public static class SIPAuthorisationDigest
{
    public static SIPAuthenticationHeader GetAuthorisationHeader(SIPAuthenticationHeader challenge, string username,
        string password, SIPMethodsEnum method, string uri)
    {
        var realm = challenge.Fields.GetValueOrDefault("realm", "");
        var nonce = challenge.Fields.GetValueOrDefault("nonce", "");
        var qop = challenge.Fields.GetValueOrDefault("qop");
        // The challenge's algorithm field is ignored, and the response is always MD5 with nc fixed
        // at 00000001. SIPSorcery's digest code also answers SHA-256 challenges.
        var ha1 = Md5($"{username}:{realm}:{password}");
        var ha2 = Md5($"{method}:{uri}");
        var auth = new SIPAuthenticationHeader(challenge.HeaderName == "WWW-Authenticate" ? "Authorization" : "Proxy-Authorization");
        auth.Fields["username"] = username;
        auth.Fields["realm"] = realm;
        auth.Fields["nonce"] = nonce;
        auth.Fields["uri"] = uri;
        if (qop is not null && qop.Split(',').Any(q => q.Trim() == "auth"))
        {
            var cnonce = Guid.NewGuid().ToString("N")[..16];
            const string nc = "00000001";
            auth.Fields["response"] = Md5($"{ha1}:{nonce}:{nc}:{cnonce}:auth:{ha2}");
            auth.Fields["cnonce"] = cnonce;
            auth.Fields["nc"] = nc;
            auth.Fields["qop"] = "auth";
        }
        else
        {
            auth.Fields["response"] = Md5($"{ha1}:{nonce}:{ha2}");
        }
        auth.Fields["algorithm"] = "MD5";
        if (challenge.Fields.TryGetValue("opaque", out var opaque)) auth.Fields["opaque"] = opaque;
        return auth;
    }

    private static string Md5(string s) => Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(s)));
}
