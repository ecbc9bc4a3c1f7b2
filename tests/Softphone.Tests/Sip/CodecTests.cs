/*
 * Checks each codec the registry resolves by name with a 440 Hz tone of amplitude 8000, one 20 ms
 * frame at the codec's PCM rate. Five frames are encoded and decoded through one session. The
 * encoded size is checked where the case gives one, and the last decoded frame must be full length
 * with a peak near the input level.
 */
using Softphone.Shared.Services.Codecs;

namespace Softphone.Tests.Sip;

/// <summary>The voice codecs the registry offers: a 20 ms tone survives encode and decode.</summary>
public class CodecTests
{
    [Theory]
    [InlineData("PCMU", 160)]
    [InlineData("PCMA", 160)]
    [InlineData("G722", 160)]
    [InlineData("OPUS", -1)]
    public void ToneSurvivesEncodeAndDecode(string name, int encodedBytes)
    {
        using var session = new CodecRegistry().ResolveByName(name)!.CreateSession();
        var rate = session.Definition.PcmSampleRate;
        byte[] Tone()
        {
            // rate / 50 samples is 20 ms at two bytes each; at 8000 Hz that is 160 samples and 320
            // bytes.
            var pcm = new byte[rate / 50 * 2];
            for (var i = 0; i < rate / 50; i++)
                BitConverter.TryWriteBytes(pcm.AsSpan(i * 2), (short)(8000 * Math.Sin(2 * Math.PI * 440 * i / rate)));
            return pcm;
        }

        byte[] decoded = Array.Empty<byte>();
        for (var frame = 0; frame < 5; frame++)   // codecs with state settle over a few frames
        {
            var encoded = session.Encode(Tone());
            if (encodedBytes > 0) Assert.Equal(encodedBytes, encoded.Length);
            decoded = session.Decode(encoded);
        }

        Assert.Equal(rate / 50 * 2, decoded.Length);
        var peak = Enumerable.Range(0, decoded.Length / 2).Max(i => Math.Abs((int)BitConverter.ToInt16(decoded, i * 2)));
        // The range around the input amplitude of 8000 allows for codec loss without accepting
        // silence or clipping.
        Assert.InRange(peak, 5000, 11000);
    }
}
