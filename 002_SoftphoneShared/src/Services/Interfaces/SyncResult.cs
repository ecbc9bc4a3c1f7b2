namespace Softphone.Shared.Services.Interfaces;

/// <summary>Outcome of one sync pass: what was added, updated and deleted locally.</summary>
public class SyncResult
{
    public bool Success { get; set; }
    public string? ErrorMessage { get; set; }
    public int ItemsAdded { get; set; }
    public int ItemsUpdated { get; set; }
    public int ItemsDeleted { get; set; }
}
