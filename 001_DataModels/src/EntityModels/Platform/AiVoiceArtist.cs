/*
 * Holds a voice entry with a locale, gender, description, an external reference string and a
 * system-default flag; audio playout items link back to it through the collection below.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Platform;

public class AiVoiceArtist
{
    // ==================== PRIMARY KEY ====================
    public Guid Id { get; set; }

    // ==================== PROPERTIES ====================
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to "en-GB" when a caller sets no locale.
    /// </summary>
    public string Locale { get; set; } = "en-GB";
    public Gender Gender { get; set; }
    public string Description { get; set; } = string.Empty;
    public string AzureReference { get; set; } = string.Empty;
    public bool SystemDefault { get; set; }

    /// <summary>
    /// Starts as an empty list rather than null, so items can be added without a null check.
    /// </summary>
    public virtual ICollection<AudioPlayoutItem> AudioPlayoutsItems { get; set; } = new List<AudioPlayoutItem>();
}
