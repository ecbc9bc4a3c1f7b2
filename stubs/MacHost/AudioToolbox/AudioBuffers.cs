// Stands in for AudioToolbox's AudioBuffers / AudioBuffer: the list of native sample blocks behind
// an AVAudioPCMBuffer.
namespace AudioToolbox;

public struct AudioBuffer
{
    public IntPtr Data;
}

public class AudioBuffers
{
    private readonly AudioBuffer[] _buffers;

    internal AudioBuffers(AudioBuffer[] buffers) => _buffers = buffers;

    public int Count => _buffers.Length;

    public AudioBuffer this[int index] => _buffers[index];
}
