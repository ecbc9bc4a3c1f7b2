using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DataModels.Enums;

namespace DataModels.EntityModels.Platform;

#region AudioLibraryItem

/// <summary>
/// Represents an audio item stored in the audio library, including details such as its name, description,
/// category, audio type, and associated metadata. Audio items can be categorised and tagged for easier organisation
/// and retrieval within the library. The entity also tracks usage statistics, including the number of times it
/// has been used and the last used date, providing insights into audio item popularity and usage patterns.
/// Additionally, it includes properties for managing audio file information, such as blob URLs, file sizes,
/// durations, formats, and codec details, ensuring comprehensive management of audio resources in the library.
/// </summary>
public class AudioLibraryItem
{
    /// <summary>
    /// Library audio owned by a phone system; the file itself lives in blob storage under BlobUrl.
    /// </summary>
    public Guid Id { get; set; }

    public Guid PhoneSystemId { get; set; }
    public virtual PhoneSystem PhoneSystem { get; set; } = null!;

    /// <summary>
    /// Name, Category and BlobUrl have no initialiser, so they are null until set even though the
    /// columns are required.
    /// </summary>
    [Required]
    [MaxLength(200)]
    public string Name { get; set; }

    [MaxLength(500)]
    public string? Description { get; set; }

    [Required]
    [MaxLength(50)]
    public string Category { get; set; }

    public AudioType AudioType { get; set; }
    /// <summary>
    /// The Ai fields only apply when the audio is generated from text rather than uploaded.
    /// </summary>
    public string? AiText { get; set; }
    public Guid? AiVoiceArtistId { get; set; }
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    // Navigation
    public virtual AiVoiceArtist? AiVoiceArtist { get; set; }

    [MaxLength(50)]
    public string AiLanguage { get; set; } = "en-GB";

    [MaxLength(50)]
    public string? AiEmotion { get; set; }

    /// <summary>
    /// 1.0 means normal speed and pitch; null leaves the voice defaults.
    /// </summary>
    public double? AiSpeed { get; set; } = 1.0;
    public double? AiPitch { get; set; } = 1.0;

    [Required]
    [MaxLength(500)]
    public string BlobUrl { get; set; }

    /// <summary>
    /// Blob container name, defaulting to the shared audio library container.
    /// </summary>
    [MaxLength(100)]
    public string ContainerName { get; set; } = "audio-library";

    // Audio File Info
    public long FileSizeBytes { get; set; }
    public int DurationSeconds { get; set; }

    [MaxLength(10)]
    public string? FileFormat { get; set; }

    [MaxLength(50)]
    public string? Codec { get; set; }
    public int? SampleRate { get; set; }
    public int? BitRate { get; set; }

    // Usage
    public int UsageCount { get; set; }
    /// <summary>
    /// UsageCount and LastUsedUtc must be updated together by whoever plays the item.
    /// </summary>
    public DateTime? LastUsedUtc { get; set; }

    public bool IsSystemDefault { get; set; }
    public bool IsPublic { get; set; }
    /// <summary>
    /// When false the item must be kept even if a user asks to delete it.
    /// </summary>
    public bool CanBeDeleted { get; set; } = true;
    public string? Tags { get; set; }

    public string? CreatedByUserId { get; set; }
    public virtual ApplicationUser? CreatedByUser { get; set; }
    public DateTime? ModifiedAtUtc { get; set; }
    public string? ModifiedByUserId { get; set; }

    /// <summary>
    /// Soft delete: the row and blob stay; deleter and time are recorded alongside.
    /// </summary>
    public bool IsDeleted { get; set; }
    public DateTime? DeletedAtUtc { get; set; }
    public string? DeletedByUserId { get; set; }
}
#endregion
