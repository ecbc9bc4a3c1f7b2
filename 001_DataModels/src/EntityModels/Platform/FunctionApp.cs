using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Platform
{
    /// <summary>
    /// Represents a managed Azure Function App deployed to App Service Plans.
    /// Can be deployed to multiple servers with independently configurable versions.
    /// </summary>
    [Table("FunctionApps")]
    public class FunctionApp
    {
        /// <summary>
        /// Unique identifier for the function app.
        /// </summary>
        [Key]
        public Guid Id { get; set; }

        /// <summary>
        /// Display name of the function app.
        /// </summary>
        [Required]
        [MaxLength(100)]
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Optional description of what this function app does.
        /// </summary>
        [MaxLength(500)]
        public string? Description { get; set; }

        /// <summary>
        /// Git repository URL or GitHub release URL for downloading the function app.
        /// </summary>
        [Required]
        [MaxLength(500)]
        public string GitHubRepoUrl { get; set; } = string.Empty;

        /// <summary>
        /// GitHub release tag to download (e.g., "v1.0.0", "latest").
        /// Used when GitHubRepoUrl points to a GitHub repository.
        /// </summary>
        [MaxLength(100)]
        public string? GitHubReleaseTag { get; set; } = "latest";

        /// <summary>
        /// GitHub release asset pattern - file name or glob pattern for the release asset.
        /// Example: "function-app-*.zip" or "PbxFunctionHandlers.zip"
        /// </summary>
        [MaxLength(200)]
        public string? GitHubArtifactPattern { get; set; } = "*.zip";

        /// <summary>
        /// Whether this function app is enabled for deployment.
        /// </summary>
        public bool IsActive { get; set; } = true;

        /// <summary>
        /// Version of the function app currently deployed.
        /// </summary>
        [MaxLength(100)]
        public string? CurrentVersion { get; set; }

        /// <summary>
        /// Encrypted GitHub Personal Access Token for accessing private repositories or higher rate limits.
        /// </summary>
        [MaxLength(500)]
        public string? GitHubTokenEncrypted { get; set; }

        /// <summary>
        /// Environment variables for the function app in JSON format, stored encrypted.
        /// </summary>
        [Column(TypeName = "nvarchar(max)")]
        public string? EnvironmentVariablesEncrypted { get; set; }

        /// <summary>
        /// Timestamp when this function app was created.
        /// </summary>
        public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Timestamp when this function app was last modified.
        /// </summary>
        public DateTime ModifiedAtUtc { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// User ID of the administrator who created this function app.
        /// </summary>
        [MaxLength(256)]
        public string? CreatedBy { get; set; }

        /// <summary>
        /// User ID of the administrator who last modified this function app.
        /// </summary>
        [MaxLength(256)]
        public string? ModifiedBy { get; set; }

        /// <summary>
        /// Servers where this function app is deployed.
        /// </summary>
        public virtual ICollection<FunctionAppServer> FunctionAppServers { get; set; } = new List<FunctionAppServer>();
    }
}
