// Stands in for AVFoundation's AVAudioConverter: converts between sample formats (Int16 / Float32)
// and sample rates. The rate change is a linear interpolation that keeps its place and last samples
// between calls, so one converter fed packet after packet gives a continuous signal.
using Foundation;

namespace AVFoundation;

public enum AVAudioConverterInputStatus : long
{
    HaveData = 0,
    NoDataNow = 1,
    EndOfStream = 2,
}

public enum AVAudioConverterOutputStatus : long
{
    HaveData = 0,
    InputRanDry = 1,
    EndOfStream = 2,
    Error = 3,
}

public delegate AVAudioBuffer AVAudioConverterInputHandler(uint inNumberOfPackets, out AVAudioConverterInputStatus outStatus);

public class AVAudioConverter : NSObject
{
    private readonly List<float> _pending = new();
    private double _position;

    public AVAudioConverter(AVAudioFormat fromFormat, AVAudioFormat toFormat)
    {
        InputFormat = fromFormat;
        OutputFormat = toFormat;
    }

    public AVAudioFormat InputFormat { get; }

    public AVAudioFormat OutputFormat { get; }

    /// <summary>
    /// Asks the handler for input until the output buffer is full or the handler has no more now.
    /// Only the first channel of the input is read; every output channel gets the same signal.
    /// </summary>
    public AVAudioConverterOutputStatus ConvertToBuffer(AVAudioBuffer outputBuffer, out NSError? outError, AVAudioConverterInputHandler inputHandler)
    {
        outError = null;
        if (outputBuffer is not AVAudioPcmBuffer output)
        {
            outError = new NSError(new NSString("AVFoundationErrorDomain"), -50, "output is not a PCM buffer");
            return AVAudioConverterOutputStatus.Error;
        }

        var step = InputFormat.SampleRate / OutputFormat.SampleRate;
        var written = 0;
        var status = AVAudioConverterInputStatus.HaveData;
        while (true)
        {
            while (written < output.FrameCapacity && (int)_position + 1 < _pending.Count)
            {
                var i = (int)_position;
                var f = (float)(_position - i);
                var sample = _pending[i] * (1 - f) + _pending[i + 1] * f;
                for (int c = 0; c < output.Format.ChannelCount; c++)
                    output.Write(written, c, sample);
                written++;
                _position += step;
            }
            var consumed = Math.Min((int)_position, _pending.Count);
            _pending.RemoveRange(0, consumed);
            _position -= consumed;

            if (written >= output.FrameCapacity || status != AVAudioConverterInputStatus.HaveData)
                break;
            var input = inputHandler((uint)Math.Ceiling((output.FrameCapacity - written) * step), out status);
            if (status == AVAudioConverterInputStatus.HaveData && input is AVAudioPcmBuffer pcm)
            {
                for (int frame = 0; frame < pcm.FrameLength; frame++)
                    _pending.Add(pcm.Read(frame, 0));
            }
        }

        output.FrameLength = (uint)written;
        return status switch
        {
            AVAudioConverterInputStatus.EndOfStream => AVAudioConverterOutputStatus.EndOfStream,
            AVAudioConverterInputStatus.NoDataNow when written == 0 => AVAudioConverterOutputStatus.InputRanDry,
            _ => AVAudioConverterOutputStatus.HaveData,
        };
    }
}
