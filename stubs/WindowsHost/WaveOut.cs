// Stands in for NAudio.WinForms' WaveOut (winmm.dll, Windows only; that package has no plain net10.0 build):
// only the two static members WindowsAudioService calls. There is no winmm here, so no output device is listed.
namespace NAudio.Wave;

public static class WaveOut
{
    public static int DeviceCount => 0;

    public static WaveOutCapabilities GetCapabilities(int devNumber) =>
        throw new ArgumentOutOfRangeException(nameof(devNumber), "No winmm output devices on this host.");
}
