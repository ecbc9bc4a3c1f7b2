using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Platform
{
    /// <summary>
    /// Represents the deployment of a specific function app to a specific server (App Service Plan).
    /// Allows different function apps to run on different versions across different servers.
    /// </summary>
    [Table("FunctionAppServers")]
    public class FunctionAppServer
    {
        /// <summary>
        /// Unique identifier for this deployment record.
        /// </summary>
        [Key]
        public Guid Id { get; set; }

        /// <summary>
        /// Reference to the function app being deployed.
        /// </summary>
        [Required]
        public Guid FunctionAppId { get; set; }

        /// <summary>
        /// Reference to the server (App Service Plan) where the function app is deployed.
        /// </summary>
        [Required]
        public Guid ServerId { get; set; }

        /// <summary>
        /// Version currently deployed on this server.
        /// </summary>
        [MaxLength(100)]
        public string? DeployedVersion { get; set; }

        /// <summary>
        /// Whether this function app should be deployed to this server.
        /// </summary>
        public bool IsEnabled { get; set; } = true;

        /// <summary>
        /// Timestamp of the last deployment to this server.
        /// </summary>
        public DateTime? LastDeployedAtUtc { get; set; }

        /// <summary>
        /// Status of the last deployment attempt (Success, Failed, InProgress).
        /// </summary>
        [MaxLength(50)]
        public string? LastDeploymentStatus { get; set; }

        /// <summary>
        /// Detailed error message if the last deployment failed.
        /// </summary>
        [MaxLength(1000)]
        public string? LastDeploymentError { get; set; }

        /// <summary>
        /// Timestamp when this deployment record was created.
        /// </summary>
        public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Timestamp when this deployment record was last modified.
        /// </summary>
        public DateTime ModifiedAtUtc { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// User ID of the administrator who created this deployment.
        /// </summary>
        [MaxLength(256)]
        public string? CreatedBy { get; set; }

        /// <summary>
        /// Navigation property to the function app.
        /// </summary>
        [ForeignKey("FunctionAppId")]
        public virtual FunctionApp? FunctionApp { get; set; }

        /// <summary>
        /// Navigation property to the server.
        /// </summary>
        [ForeignKey("ServerId")]
        public virtual Server? Server { get; set; }
    }
}
