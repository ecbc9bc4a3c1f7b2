/*
 * Maps a resource key to its localized string for display.
 */
namespace Softphone.Shared.Services.Interfaces;

public interface ILocalizer
{
    string GetString(string key);
}
