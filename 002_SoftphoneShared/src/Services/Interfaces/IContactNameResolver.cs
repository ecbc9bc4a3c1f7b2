namespace Softphone.Shared.Services.Interfaces;

/// <summary>
/// Shared lookup for displaying a friendly name next to a raw number.
/// </summary>
public interface IContactNameResolver
{
    /// <summary>
    /// Returns the best known display name for <paramref name="number"/>, or <c>null</c>
    /// when nothing matches.
    /// </summary>
    Task<string?> ResolveNameAsync(string? number, Guid? phoneSystemId = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Normalized-number → display-name map of every known entry. The returned map must be
    /// treated as read-only.
    /// </summary>
    Task<IReadOnlyDictionary<string, string>> GetNumberNameMapAsync(CancellationToken cancellationToken = default);

    /// <summary>Normalizes a number the same way the resolver does internally.</summary>
    string NormalizeNumber(string? number);

    /// <summary>Discards the cached data so the next lookup refetches.</summary>
    void Invalidate();
}
