using System.ComponentModel.DataAnnotations;

namespace DataModels.EntityModels.Platform;

/// <summary>
/// Service availability measurement rules for monitored connectivity services.
/// Each device is linked to exactly one profile via SupervisorDevice.SignallingProfileId.
/// A version bump retires the previous row by setting SupersededAtUtc rather
/// than deleting or updating in place, so completed measurement cycles retain
/// a reference to whatever profile governed them.
/// </summary>
public class SignallingProfile
{
    /// <summary>
    /// Each version bump adds a new row with its own Id, so devices and past cycles keep pointing
    /// at the exact version that governed them.
    /// </summary>
    [Key]
    public Guid Id { get; set; }

    /// <summary>
    /// Service-state category this profile governs.
    /// Nullable so that legacy rows without a category remain loadable.
    /// </summary>
    [MaxLength(10)]
    public string? BasedOnCategory { get; set; }

    /// <summary>
    /// Distinct edition of a standard/category. Nullable for legacy
    /// profiles that don't carry one.
    /// </summary>
    [MaxLength(60)]
    public string? StandardEdition { get; set; }

    /// <summary>
    /// Code can repeat across versions, because a new version is a new row rather than an edit to
    /// the old one.
    /// </summary>
    [Required]
    [MaxLength(30)]
    public string Code { get; set; } = string.Empty;

    [Required]
    [MaxLength(100)]
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Number of monitoring paths graded per measurement cycle. Defaults to 1.
    /// </summary>
    [Required]
    public int GradedPathCount { get; set; } = 1;

    /// <summary>
    /// Consecutive path-down graded checks before the site is declared
    /// faulty. Defaults to 3.
    /// </summary>
    [Required]
    public int MissThreshold { get; set; } = 3;

    /// <summary>
    /// Primary reporting and all-paths-failed intervals have no defaults and are required. A
    /// profile built without them stores zero seconds.
    /// </summary>
    [Required]
    public int PrimaryReportingSeconds { get; set; }

    /// <summary>
    /// The alternative and stepped-up intervals are optional. Null means the profile defines no
    /// alternative reporting.
    /// </summary>
    public int? AlternativeReportingSeconds { get; set; }
    public int? AlternativeSteppedUpSeconds { get; set; }

    [Required]
    public int AllPathsFailedSeconds { get; set; }

    /// <summary>
    /// Null means the profile has no catastrophic check.
    /// </summary>
    public int? CatastrophicCheckSeconds { get; set; }

    [Required]
    public int MaxReportDelayHours { get; set; }

    [Required]
    public bool RequiresSecurity { get; set; }

    /// <summary>
    /// Both percentages are nullable decimals with no column type set, so EF Core uses its provider
    /// default precision for them.
    /// </summary>
    public decimal? AvailabilityTargetPercent { get; set; }

    public decimal? PerPathAvailabilityPercent { get; set; }

    /// <summary>
    /// The starting version is 1 and it is bumped on supersession. Nothing here ties versions of
    /// the same Code together.
    /// </summary>
    [Required]
    public int Version { get; set; } = 1;

    /// <summary>
    /// This defaults to the time the object is created, not the time it is saved.
    /// </summary>
    [Required]
    public DateTime EffectiveFromUtc { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Set when a newer version supersedes this row, preserving history.
    /// </summary>
    public DateTime? SupersededAtUtc { get; set; }

    /// <summary>
    /// This flag tells built-in profiles apart from those created by users.
    /// </summary>
    [Required]
    public bool IsSystemDefined { get; set; }

    /// <summary>
    /// The supervisor devices linked to this profile. The inverse navigation
    /// of SupervisorDevice.SignallingProfile.
    /// </summary>
    public virtual ICollection<SupervisorDevice> Devices { get; set; } = new List<SupervisorDevice>();

    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    public string? CreatedByUserId { get; set; }
    public DateTime? ModifiedAtUtc { get; set; }
    public string? ModifiedByUserId { get; set; }
}
