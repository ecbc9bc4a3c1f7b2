namespace Softphone.Mobile.Core.ViewModels.Voicemail;

/// <summary>
/// Represents a predefined timeout option.
/// </summary>
/// <param name="Seconds">The timeout in seconds.</param>
/// <param name="Label">The display label.</param>
public record TimeoutOption(int Seconds, string Label)
{
    /// <summary>
    /// Replaces the record's generated member listing, so lists display only Label.
    /// </summary>
    public override string ToString() => Label;
}
