using DataModels.EntityModels.Platform.CallingPoints;
using DataModels.EntityModels.Platform.SystemModules;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Platform;

#region AudioPlayoutItem

/// <summary>
/// Represents an audio message that can be played during a call.
/// </summary>
public class AudioPlayoutItem
{
    #region Properties

    /// <summary>
    /// Gets or sets the unique identifier for this audio playout item.
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    /// Prompt played during calls, owned by the system, a phone system or a single line depending
    /// on which ids are set.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Defaults to a plain prompt.
    /// </summary>
    public AudioPlayoutType AudioPlayoutType { get; set; } = AudioPlayoutType.PROMPT;

    public string UploadTranscription { get; set; } = string.Empty;

    public string AiScript { get; set; } = string.Empty;

    public Guid? AiVoiceArtistId { get; set; }

    [ForeignKey("AiVoiceArtistId")]
    public virtual AiVoiceArtist? AiVoiceArtist { get; set; } = null; 

    /// <summary>
    /// Points at the generated or uploaded audio; empty until one exists.
    /// </summary>
    public string BlobStorageUrl { get; set; } = string.Empty;

    public DateTime CreatedAt { get; set; }

    public string CreatedBy { get; set; } = string.Empty;

    public int LengthInSeconds { get; set; }

    /// <summary>
    /// Scope is decided by these two ids: neither set with System true means a system prompt, only
    /// SingleLineId means line-scoped, and any PhoneSystemId means phone-system scoped even if
    /// SingleLineId is also set.
    /// </summary>
    public Guid? PhoneSystemId { get; set; }

    [ForeignKey("PhoneSystemId")]
    public virtual PhoneSystem? PhoneSystem { get; set; } = null;

    public Guid? SingleLineId { get; set; } 

    [ForeignKey("SingleLineId")]
    public virtual SingleLine? SingleLine { get; set; } = null;

    /// <summary>
    /// Only counts as a system prompt when neither owner id is set, see IsSystemPrompt.
    /// </summary>
    public bool System { get; set; }

    /// <summary>
    /// True when the audio came from a file upload rather than AI generation from AiScript.
    /// </summary>
    public bool Uploaded { get; set; }

    // Soft delete properties
    public bool IsDeleted { get; set; }
    public DateTime? DeletedAtUtc { get; set; }

    /// <summary>
    /// Null for ordinary prompts; set when this item serves as a default of the given kind.
    /// </summary>
    public AudioPlayoutDefaultType? AudioPlayoutDefaultType { get; set; }

    public virtual ICollection<SystemModule> SystemModules { get; set; } = new List<SystemModule>();
    #endregion

    /// <summary>
    /// Gets a value indicating whether this audio message is a system-wide prompt (not owned by any specific customer).
    /// </summary>
    [NotMapped]
    public bool IsSystemPrompt => System && !PhoneSystemId.HasValue && !SingleLineId.HasValue;

    /// <summary>
    /// Gets a value indicating whether this audio message belongs to a Single Line (PBX line) rather than to the whole system or a specific phone system.
    /// </summary>
    [NotMapped]
    public bool IsSingleLineScoped => SingleLineId.HasValue && !PhoneSystemId.HasValue;

    /// <summary>
    /// Gets a value indicating whether this audio message is scoped to a specific phone system.
    /// </summary>
    [NotMapped]
    public bool IsPhoneSystemScoped => PhoneSystemId.HasValue;
}
#endregion
