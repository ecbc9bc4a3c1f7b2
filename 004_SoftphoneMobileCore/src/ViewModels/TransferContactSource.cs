namespace Softphone.Mobile.Core.ViewModels;

/// <summary>
/// Chooses whether the transfer flow searches the company directory or the device address book.
/// </summary>
public enum TransferContactSource
{
    /// <summary>
    /// Searches the company directory for a transfer target.
    /// </summary>
    Directory,
    /// <summary>
    /// Searches the device address book instead.
    /// </summary>
    Device
}
