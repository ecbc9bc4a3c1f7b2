// Stands in for SIPSorcery.Net's SDP (RFC 4566) types: session description with audio media
// announcements, their rtpmap/fmtp formats and the send/receive direction; parsing and building.
using System.Text;
using SIPSorceryMedia.Abstractions;

namespace SIPSorcery.Net;

public enum SDPMediaTypesEnum
{
    /// <summary>
    /// Only audio exists here, whereas SIPSorcery's SDPMediaTypesEnum also has video, application
    /// and other media types.
    /// </summary>
    audio
}

public enum MediaStreamStatusEnum
{
    SendRecv,
    SendOnly,
    RecvOnly,
    Inactive
}

public enum SdpType
{
    offer,
    answer
}

public enum SetDescriptionResultEnum
{
    OK,
    AudioIncompatible,
    Error
}

/// <summary>One payload type of a media line: id, rtpmap name/rate/channels and fmtp.</summary>
public class SDPAudioVideoMediaFormat
{
    public int ID { get; }
    public string Name { get; }
    public int ClockRate { get; }
    public int Channels { get; }
    public string Fmtp { get; }

    public SDPAudioVideoMediaFormat(AudioFormat format)
        : this(format.FormatID, format.FormatName, format.RtpClockRate, format.ChannelCount, format.Parameters)
    {
    }

    public SDPAudioVideoMediaFormat(int id, string name, int clockRate, int channels, string fmtp)
    {
        ID = id;
        Name = name;
        ClockRate = clockRate;
        Channels = channels;
        Fmtp = fmtp;
    }

    public AudioFormat ToAudioFormat() => new(ID, Name, ClockRate, Channels, Fmtp);

    public bool IsTelephoneEvent => string.Equals(Name, "telephone-event", StringComparison.OrdinalIgnoreCase);

    /// <summary>Same codec: same name and RTP clock rate.</summary>
    public bool Matches(SDPAudioVideoMediaFormat other) =>
        string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase) && ClockRate == other.ClockRate;
}

public class SDPMediaAnnouncement
{
    public SDPMediaTypesEnum Media { get; set; } = SDPMediaTypesEnum.audio;
    public int Port { get; set; }
    public string Transport { get; set; } = "RTP/AVP";
    public string ConnectionAddress { get; set; }
    public List<SDPAudioVideoMediaFormat> MediaFormats { get; } = new();
    public MediaStreamStatusEnum Status { get; set; } = MediaStreamStatusEnum.SendRecv;
}

public class SDP
{
    public string SessionId { get; set; } = Random.Shared.Next(1, int.MaxValue).ToString();
    public int Version { get; set; }
    public string ConnectionAddress { get; set; }
    public List<SDPMediaAnnouncement> Media { get; } = new();

    /// <summary>
    /// Without an rtpmap line, a payload id resolves only for 0, 8 and 9 here, and Finish drops any
    /// other such id. SIPSorcery's well-known static formats cover more of the RFC 3551 table, such
    /// as G729.
    /// </summary>
    private static readonly Dictionary<int, (string Name, int Rate)> StaticTypes = new()
    {
        [0] = ("PCMU", 8000), [8] = ("PCMA", 8000), [9] = ("G722", 8000)
    };

    public static SDP ParseSDPDescription(string text)
    {
        var sdp = new SDP();
        SDPMediaAnnouncement media = null;
        var rtpmaps = new Dictionary<int, string>();
        var fmtps = new Dictionary<int, string>();
        var ids = new List<int>();

        void Finish()
        {
            if (media is null) return;
            foreach (var id in ids)
            {
                string name; int rate; var channels = 1;
                if (rtpmaps.TryGetValue(id, out var map))
                {
                    var parts = map.Split('/');
                    name = parts[0];
                    rate = parts.Length > 1 ? int.Parse(parts[1]) : 8000;
                    if (parts.Length > 2) channels = int.Parse(parts[2]);
                }
                else if (StaticTypes.TryGetValue(id, out var st)) (name, rate) = st;
                else continue;
                media.MediaFormats.Add(new SDPAudioVideoMediaFormat(id, name, rate, channels, fmtps.GetValueOrDefault(id)));
            }
            sdp.Media.Add(media);
        }

        foreach (var raw in text.Split('\n'))
        {
            var line = raw.TrimEnd('\r');
            if (line.Length < 2 || line[1] != '=') continue;
            var value = line[2..];
            switch (line[0])
            {
                case 'o':
                    var o = value.Split(' ');
                    if (o.Length > 2)
                    {
                        sdp.SessionId = o[1];
                        int.TryParse(o[2], out var version);
                        sdp.Version = version;
                    }
                    break;
                case 'c':
                    var address = value.Split(' ').Last();
                    if (media is null) sdp.ConnectionAddress = address;
                    else media.ConnectionAddress = address;
                    break;
                case 'm':
                    Finish();
                    var m = value.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    // A non-audio m-line sets media to null here, so it and its a= lines are
                    // skipped and never reach sdp.Media. SIPSorcery parses video, application and
                    // other media sections too.
                    media = m[0] == "audio" ? new SDPMediaAnnouncement { Port = int.Parse(m[1]), Transport = m[2] } : null;
                    rtpmaps.Clear();
                    fmtps.Clear();
                    ids = media is null ? new List<int>() : m.Skip(3).Select(int.Parse).ToList();
                    break;
                case 'a' when media is not null:
                    var colon = value.IndexOf(':');
                    var attr = colon < 0 ? value : value[..colon];
                    var arg = colon < 0 ? "" : value[(colon + 1)..];
                    switch (attr)
                    {
                        case "rtpmap":
                            var sp = arg.IndexOf(' ');
                            rtpmaps[int.Parse(arg[..sp])] = arg[(sp + 1)..].Trim();
                            break;
                        case "fmtp":
                            var fsp = arg.IndexOf(' ');
                            fmtps[int.Parse(arg[..fsp])] = arg[(fsp + 1)..].Trim();
                            break;
                        case "sendrecv": media.Status = MediaStreamStatusEnum.SendRecv; break;
                        case "sendonly": media.Status = MediaStreamStatusEnum.SendOnly; break;
                        case "recvonly": media.Status = MediaStreamStatusEnum.RecvOnly; break;
                        case "inactive": media.Status = MediaStreamStatusEnum.Inactive; break;
                    }
                    break;
            }
        }
        Finish();
        return sdp;
    }

    public override string ToString()
    {
        var sb = new StringBuilder();
        sb.Append("v=0\r\n");
        sb.Append($"o=- {SessionId} {Version} IN IP4 {ConnectionAddress}\r\n");
        sb.Append("s=-\r\n");
        sb.Append($"c=IN IP4 {ConnectionAddress}\r\n");
        sb.Append("t=0 0\r\n");
        foreach (var m in Media)
        {
            sb.Append($"m={m.Media} {m.Port} {m.Transport} {string.Join(" ", m.MediaFormats.Select(f => f.ID))}\r\n");
            foreach (var f in m.MediaFormats)
            {
                sb.Append($"a=rtpmap:{f.ID} {f.Name}/{f.ClockRate}{(f.Channels > 1 ? "/" + f.Channels : "")}\r\n");
                if (!string.IsNullOrEmpty(f.Fmtp)) sb.Append($"a=fmtp:{f.ID} {f.Fmtp}\r\n");
            }
            sb.Append($"a={m.Status.ToString().ToLowerInvariant()}\r\n");
        }
        return sb.ToString();
    }
}
