namespace Softphone.Shared.Services.Interfaces;

/// <summary>
/// Service responsible for database initialization and schema management
/// </summary>
public interface IDbInitializationService
{
    /// <summary>
    /// Initializes the database and ensures all tables exist with correct schema
    /// </summary>
    Task InitializeAsync();

    /// <summary>
    /// Ensures the database is initialized, calling InitializeAsync if necessary
    /// </summary>
    Task EnsureInitializedAsync();

    /// <summary>
    /// Checks if the database has been initialized
    /// </summary>
    Task<bool> IsDatabaseInitializedAsync();

    /// <summary>
    /// Resets the database (deletes and recreates all tables)
    /// </summary>
    Task ResetDatabaseAsync();
}
