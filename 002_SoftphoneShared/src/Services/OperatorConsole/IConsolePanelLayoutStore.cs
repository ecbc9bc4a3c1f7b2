namespace Softphone.Shared.Services.OperatorConsole;

/// <summary>
/// Stores where each console panel was last placed, per phone system.
/// </summary>
public interface IConsolePanelLayoutStore
{
    /// <summary>
    /// Loads the saved layout for the given phone system.
    /// </summary>
    Task<ConsolePanelLayout> LoadAsync(Guid phoneSystemId);

    /// <summary>
    /// Overwrites the layout saved for the phone system.
    /// </summary>
    Task SaveAsync(Guid phoneSystemId, ConsolePanelLayout layout);
}
