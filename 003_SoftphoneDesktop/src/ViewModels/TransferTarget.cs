namespace Softphone.Desktop.ViewModels;

/// <summary>A person or number the active call can be transferred to.</summary>
public class TransferTarget
{
    public string DisplayName { get; init; } = string.Empty;

    public string Number { get; init; } = string.Empty;
}
