// Stands in for the Mac's microphone and speaker. The microphone gives silence, or, when the
// environment variable MACHOST_MIC_WAV names a WAV file, that file's samples once through and then
// silence. The speaker, when MACHOST_SPEAKER_WAV names a file, writes what reaches it there as a
// 16-bit mono WAV file at the hardware rate. Both run in real time at 48 kHz mono.
using System.Diagnostics;
using System.Text;

namespace Stubs.MacHost;

public static class AudioDevices
{
    public const double HardwareSampleRate = 48000;

    private static readonly object _lock = new();
    private static float[]? _micSamples;
    private static int _micPosition;
    private static FileStream? _speakerFile;

    /// <summary>
    /// The next frames from the microphone, as floats at the hardware rate.
    /// </summary>
    internal static float[] ReadMicrophone(int frames)
    {
        lock (_lock)
        {
            if (_micSamples == null)
            {
                var path = Environment.GetEnvironmentVariable("MACHOST_MIC_WAV");
                _micSamples = string.IsNullOrEmpty(path) ? Array.Empty<float>() : WavFile.ReadMono(path, HardwareSampleRate);
            }
            var result = new float[frames];
            var available = Math.Clamp(_micSamples.Length - _micPosition, 0, frames);
            Array.Copy(_micSamples, _micPosition, result, 0, available);
            _micPosition += available;
            return result;
        }
    }

    internal static void PlayToSpeaker(float[] samples)
    {
        lock (_lock)
        {
            var path = Environment.GetEnvironmentVariable("MACHOST_SPEAKER_WAV");
            if (string.IsNullOrEmpty(path))
                return;
            _speakerFile ??= WavFile.Create(path, (int)HardwareSampleRate);
            WavFile.Append(_speakerFile, samples);
        }
    }

    /// <summary>
    /// Runs an action every period on its own thread, keeping to real time, until cancelled.
    /// </summary>
    internal static CancellationTokenSource RunClock(string name, TimeSpan period, Action tick)
    {
        var cts = new CancellationTokenSource();
        var thread = new Thread(() =>
        {
            var clock = Stopwatch.StartNew();
            long ticks = 0;
            while (!cts.IsCancellationRequested)
            {
                ticks++;
                var wait = TimeSpan.FromTicks(period.Ticks * ticks) - clock.Elapsed;
                if (wait > TimeSpan.Zero)
                    cts.Token.WaitHandle.WaitOne(wait);
                if (!cts.IsCancellationRequested)
                    tick();
            }
        })
        {
            IsBackground = true,
            Name = name,
        };
        thread.Start();
        return cts;
    }
}

internal static class WavFile
{
    /// <summary>
    /// Reads a PCM WAV file (8/16/24/32-bit integer or 32-bit float), keeps the first channel, and
    /// brings it to the given rate by linear interpolation.
    /// </summary>
    public static float[] ReadMono(string path, double rate)
    {
        var data = Read(File.ReadAllBytes(path), out var fileRate);
        if (data.Length == 0 || fileRate == rate)
            return data;
        var step = fileRate / rate;
        var result = new float[(int)((data.Length - 1) / step) + 1];
        for (int i = 0; i < result.Length; i++)
        {
            var pos = i * step;
            var j = (int)pos;
            var f = (float)(pos - j);
            result[i] = j + 1 < data.Length ? data[j] * (1 - f) + data[j + 1] * f : data[j];
        }
        return result;
    }

    /// <summary>
    /// The first channel of a WAV file's samples; throws InvalidDataException if it is not one.
    /// </summary>
    public static float[] Read(byte[] bytes, out double sampleRate)
    {
        if (bytes.Length < 12 || Encoding.ASCII.GetString(bytes, 0, 4) != "RIFF" || Encoding.ASCII.GetString(bytes, 8, 4) != "WAVE")
            throw new InvalidDataException("not a WAV file");
        int pos = 12, format = 0, channels = 0, bits = 0;
        sampleRate = 0;
        while (pos + 8 <= bytes.Length)
        {
            var id = Encoding.ASCII.GetString(bytes, pos, 4);
            var size = BitConverter.ToInt32(bytes, pos + 4);
            var body = pos + 8;
            if (id == "fmt ")
            {
                format = BitConverter.ToInt16(bytes, body);
                channels = BitConverter.ToInt16(bytes, body + 2);
                sampleRate = BitConverter.ToInt32(bytes, body + 4);
                bits = BitConverter.ToInt16(bytes, body + 14);
                if (format == 0xFFFE && size >= 26)
                    format = BitConverter.ToInt16(bytes, body + 24);
            }
            else if (id == "data" && channels > 0)
            {
                var length = Math.Min(size, bytes.Length - body);
                var frameBytes = channels * bits / 8;
                var frames = length / frameBytes;
                var samples = new float[frames];
                for (int i = 0; i < frames; i++)
                {
                    var at = body + i * frameBytes;
                    samples[i] = (format, bits) switch
                    {
                        (3, 32) => BitConverter.ToSingle(bytes, at),
                        (1, 8) => (bytes[at] - 128) / 128f,
                        (1, 16) => BitConverter.ToInt16(bytes, at) / 32768f,
                        (1, 24) => ((bytes[at] << 8 | bytes[at + 1] << 16 | bytes[at + 2] << 24) >> 8) / 8388608f,
                        (1, 32) => BitConverter.ToInt32(bytes, at) / 2147483648f,
                        _ => throw new InvalidDataException($"unsupported WAV sample format {format}/{bits}"),
                    };
                }
                return samples;
            }
            pos = body + size + (size & 1);
        }
        throw new InvalidDataException("WAV file has no data");
    }

    public static FileStream Create(string path, int rate)
    {
        var file = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
        var header = new byte[44];
        Encoding.ASCII.GetBytes("RIFF").CopyTo(header, 0);
        Encoding.ASCII.GetBytes("WAVEfmt ").CopyTo(header, 8);
        BitConverter.GetBytes(16).CopyTo(header, 16);
        BitConverter.GetBytes((short)1).CopyTo(header, 20);
        BitConverter.GetBytes((short)1).CopyTo(header, 22);
        BitConverter.GetBytes(rate).CopyTo(header, 24);
        BitConverter.GetBytes(rate * 2).CopyTo(header, 28);
        BitConverter.GetBytes((short)2).CopyTo(header, 32);
        BitConverter.GetBytes((short)16).CopyTo(header, 34);
        Encoding.ASCII.GetBytes("data").CopyTo(header, 36);
        file.Write(header);
        file.Flush();
        return file;
    }

    /// <summary>
    /// Appends samples and updates the header's sizes, so the file is a whole WAV file after every
    /// write.
    /// </summary>
    public static void Append(FileStream file, float[] samples)
    {
        var bytes = new byte[samples.Length * 2];
        for (int i = 0; i < samples.Length; i++)
            BitConverter.GetBytes((short)Math.Clamp(MathF.Round(samples[i] * 32767f), short.MinValue, short.MaxValue)).CopyTo(bytes, i * 2);
        file.Seek(0, SeekOrigin.End);
        file.Write(bytes);
        var dataBytes = (int)file.Length - 44;
        file.Seek(4, SeekOrigin.Begin);
        file.Write(BitConverter.GetBytes(36 + dataBytes));
        file.Seek(40, SeekOrigin.Begin);
        file.Write(BitConverter.GetBytes(dataBytes));
        file.Flush();
    }
}
