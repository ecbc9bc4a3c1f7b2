// Stands in for AVFoundation's audio formats and PCM buffers. A buffer's samples live in native
// memory, one block per channel (or one interleaved block), reached through FloatChannelData /
// Int16ChannelData (a pointer to the array of channel pointers) or MutableAudioBufferList.
using System.Runtime.InteropServices;
using AudioToolbox;
using Foundation;

namespace AVFoundation;

public enum AVAudioCommonFormat : ulong
{
    Other = 0,
    PCMFloat32 = 1,
    PCMFloat64 = 2,
    PCMInt16 = 3,
    PCMInt32 = 4,
}

public class AVAudioFormat : NSObject
{
    public AVAudioFormat(AVAudioCommonFormat format, double sampleRate, uint channels, bool interleaved)
    {
        CommonFormat = format;
        SampleRate = sampleRate;
        ChannelCount = channels;
        Interleaved = interleaved;
    }

    public AVAudioCommonFormat CommonFormat { get; }

    public double SampleRate { get; }

    public uint ChannelCount { get; }

    public bool Interleaved { get; }

    /// <summary>
    /// Every format but PCMInt16 gets 4 bytes per sample here, and Read and Write treat them all as
    /// Float32, whereas AVFoundation stores PCMFloat64 in 8 bytes and PCMInt32 as integers.
    /// </summary>
    internal int BytesPerSample => CommonFormat == AVAudioCommonFormat.PCMInt16 ? 2 : 4;
}

public class AVAudioBuffer : NSObject
{
    protected AVAudioBuffer(AVAudioFormat format) => Format = format;

    public AVAudioFormat Format { get; }
}

public class AVAudioPcmBuffer : AVAudioBuffer
{
    private readonly IntPtr[] _blocks;
    private IntPtr _channelPointers;

    public unsafe AVAudioPcmBuffer(AVAudioFormat format, uint frameCapacity) : base(format)
    {
        FrameCapacity = frameCapacity;
        var blockCount = format.Interleaved ? 1 : (int)format.ChannelCount;
        var samplesPerBlock = format.Interleaved ? (int)(frameCapacity * format.ChannelCount) : (int)frameCapacity;
        _blocks = new IntPtr[blockCount];
        _channelPointers = Marshal.AllocHGlobal(IntPtr.Size * Math.Max(blockCount, 1));
        for (int i = 0; i < blockCount; i++)
        {
            var bytes = Math.Max(samplesPerBlock * format.BytesPerSample, 1);
            _blocks[i] = Marshal.AllocHGlobal(bytes);
            new Span<byte>((void*)_blocks[i], bytes).Clear();
            Marshal.WriteIntPtr(_channelPointers, i * IntPtr.Size, _blocks[i]);
        }
    }

    ~AVAudioPcmBuffer() => Dispose(false);

    public uint FrameCapacity { get; }

    public uint FrameLength { get; set; }

    public IntPtr FloatChannelData => Format.CommonFormat == AVAudioCommonFormat.PCMFloat32 ? _channelPointers : IntPtr.Zero;

    public IntPtr Int16ChannelData => Format.CommonFormat == AVAudioCommonFormat.PCMInt16 ? _channelPointers : IntPtr.Zero;

    public AudioBuffers MutableAudioBufferList => new(_blocks.Select(b => new AudioBuffer { Data = b }).ToArray());

    /// <summary>
    /// The sample of one frame and channel as a float in -1..1, whatever the buffer's format.
    /// </summary>
    internal unsafe float Read(int frame, int channel)
    {
        var (block, index) = Locate(frame, channel);
        return Format.CommonFormat == AVAudioCommonFormat.PCMInt16
            ? ((short*)_blocks[block])[index] / 32768f
            : ((float*)_blocks[block])[index];
    }

    internal unsafe void Write(int frame, int channel, float value)
    {
        var (block, index) = Locate(frame, channel);
        if (Format.CommonFormat == AVAudioCommonFormat.PCMInt16)
            ((short*)_blocks[block])[index] = (short)Math.Clamp(MathF.Round(value * 32768f), short.MinValue, short.MaxValue);
        else
            ((float*)_blocks[block])[index] = value;
    }

    private (int block, int index) Locate(int frame, int channel)
    {
        return Format.Interleaved ? (0, frame * (int)Format.ChannelCount + channel) : (channel, frame);
    }

    protected override void Dispose(bool disposing)
    {
        if (_channelPointers != IntPtr.Zero)
        {
            foreach (var block in _blocks)
                Marshal.FreeHGlobal(block);
            Marshal.FreeHGlobal(_channelPointers);
            _channelPointers = IntPtr.Zero;
        }
        base.Dispose(disposing);
    }
}

/// <summary>
/// Carries no sample or host time in this stub, unlike AVFoundation's AVAudioTime.
/// </summary>
public class AVAudioTime : NSObject
{
}
