// Stands in for the portal back end (the product's own server, not in this repository):
// audio it serves (recordings, voicemail, greetings, text-to-speech stand-in) and signed media links.
using System.Security.Cryptography;
using System.Text;

namespace PortalServer;

public static class Media
{
    private const int SampleRate = 8000;

    public static string NewSecret(int bytes = 24) => Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();

    /// <summary>A mono 16-bit PCM WAV of a sine tone.</summary>
    public static byte[] Tone(double seconds, double frequency) => Wav(Samples(seconds, frequency));

    /// <summary>
    /// The text-to-speech stand-in: one short tone per word at the artist's pitch, with a gap
    /// between words, so longer scripts give longer audio.
    /// </summary>
    public static byte[] Speak(string script, double pitch)
    {
        var samples = new List<short>();
        foreach (var word in script.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            samples.AddRange(Samples(0.12 + 0.04 * Math.Min(word.Length, 10), pitch));
            samples.AddRange(new short[SampleRate / 10]);
        }
        return Wav(samples);
    }

    private static IEnumerable<short> Samples(double seconds, double frequency)
    {
        var count = (int)(seconds * SampleRate);
        for (var i = 0; i < count; i++)
        {
            yield return (short)(Math.Sin(2 * Math.PI * frequency * i / SampleRate) * 8000);
        }
    }

    private static byte[] Wav(IEnumerable<short> samples)
    {
        var data = samples.SelectMany(s => BitConverter.GetBytes(s)).ToArray();
        using var ms = new MemoryStream();
        using var w = new BinaryWriter(ms);
        w.Write("RIFF"u8.ToArray());
        w.Write(36 + data.Length);
        w.Write("WAVEfmt "u8.ToArray());
        w.Write(16);
        w.Write((short)1);
        w.Write((short)1);
        w.Write(SampleRate);
        w.Write(SampleRate * 2);
        w.Write((short)2);
        w.Write((short)16);
        w.Write("data"u8.ToArray());
        w.Write(data.Length);
        w.Write(data);
        w.Flush();
        return ms.ToArray();
    }

    /// <summary>Length of a PCM WAV from its header; anything else counts as zero seconds.</summary>
    public static int DurationSeconds(byte[] bytes)
    {
        if (bytes.Length < 44 || Encoding.ASCII.GetString(bytes, 0, 4) != "RIFF") return 0;
        var byteRate = BitConverter.ToInt32(bytes, 28);
        return byteRate <= 0 ? 0 : (int)Math.Round((bytes.Length - 44) / (double)byteRate);
    }
}

/// <summary>Short-lived media links that a player can open without a bearer token.</summary>
public sealed class MediaSigner
{
    private readonly byte[] _key = RandomNumberGenerator.GetBytes(32);

    public string Url(string baseUrl, Guid mediaId, TimeSpan lifetime)
    {
        var exp = DateTimeOffset.UtcNow.Add(lifetime).ToUnixTimeSeconds();
        return $"{baseUrl}/media/{mediaId:D}?exp={exp}&sig={Sign($"{mediaId:D}:{exp}")}";
    }

    public bool Verify(Guid mediaId, long exp, string? sig) =>
        exp >= DateTimeOffset.UtcNow.ToUnixTimeSeconds()
        && sig != null
        && CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(Sign($"{mediaId:D}:{exp}")), Encoding.ASCII.GetBytes(sig));

    public string Sign(string value) => Convert.ToHexString(HMACSHA256.HashData(_key, Encoding.UTF8.GetBytes(value))).ToLowerInvariant();
}
