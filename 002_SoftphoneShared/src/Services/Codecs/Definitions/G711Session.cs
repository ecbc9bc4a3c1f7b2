namespace Softphone.Shared.Services.Codecs.Definitions;

/// <summary>
/// A G.711 session (PCMA or PCMU, by the sample conversions it is given): one byte per 16-bit
/// sample each way; G.711 keeps no state between packets.
/// </summary>
internal sealed class G711Session(ICodecDefinition definition, Func<short, byte> encodeSample, Func<byte, short> decodeSample)
    : ICodecSession
{
    public ICodecDefinition Definition { get; } = definition;

    public byte[] Encode(byte[] pcm20msFrame)
    {
        var output = new byte[pcm20msFrame.Length / 2];
        for (var i = 0; i < output.Length; i++)
            output[i] = encodeSample(BitConverter.ToInt16(pcm20msFrame, i * 2));
        return output;
    }

    public byte[] Decode(byte[] rtpPayload)
    {
        var pcm = new byte[rtpPayload.Length * 2];
        for (var i = 0; i < rtpPayload.Length; i++)
            BitConverter.TryWriteBytes(pcm.AsSpan(i * 2), decodeSample(rtpPayload[i]));
        return pcm;
    }

    public void Dispose() { }
}
