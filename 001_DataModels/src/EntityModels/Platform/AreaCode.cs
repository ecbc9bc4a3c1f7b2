/*
 * Describes a dialling prefix under a country code, with an optional chargeband and the IDs of the
 * carriers that support it; the helper methods answer questions about that ID list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace DataModels.EntityModels.Platform;

#region AreaCode

public class AreaCode
{
    public Guid Id { get; set; }

    [Required]
    [MaxLength(10)]
    public string CountryDialingCode { get; set; } = string.Empty;

    [Required]
    [MaxLength(20)]
    public string Prefix { get; set; } = string.Empty;

    [Required]
    [MaxLength(200)]
    public string Description { get; set; } = string.Empty;

    [MaxLength(100)]
    public string? Chargeband { get; set; }

    public List<Guid> SupportedByCarrierIds { get; set; } = new();

    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    public DateTime? ModifiedAtUtc { get; set; }
    /// <summary>
    /// Keeps only the supplied carriers whose Id is in SupportedByCarrierIds and joins their names
    /// alphabetically; carriers named "Beta" and "Alpha" give "Alpha, Beta", and no match gives an
    /// empty string.
    /// </summary>
    public string GetCarrierNamesDisplay(List<Carrier> allCarriers)
    {
        var names = allCarriers
            .Where(c => SupportedByCarrierIds.Contains(c.Id))
            .Select(c => c.Name)
            .OrderBy(n => n);

        return string.Join(", ", names);
    }

    public bool IsSupportedByCarrier(Guid carrierId)
    {
        return SupportedByCarrierIds.Contains(carrierId);
    }

    /// <summary>
    /// Counts list entries, so a carrier ID listed twice counts twice.
    /// </summary>
    public int GetSupportedCarrierCount()
    {
        return SupportedByCarrierIds.Count;
    }
}
#endregion
