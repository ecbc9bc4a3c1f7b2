/*
 * Records one timestamped event for a hardware phone, with its event type, optional remote IP, an
 * unbounded payload and a short message.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DataModels.Enums;

namespace DataModels.EntityModels.Records;

public class HardwarePhoneActionLog
{
    public Guid Id { get; set; } = Guid.NewGuid();

    public Guid           HardwarePhoneId { get; set; }

    public DateTime       TimestampUtc    { get; set; } = DateTime.UtcNow;
    /// <summary>
    /// DateOnly and HourOfDay are stored separately and set by callers; nothing here derives them
    /// from TimestampUtc.
    /// </summary>
    public DateOnly       DateOnly        { get; set; }
    public byte           HourOfDay       { get; set; }

    public HardwarePhoneEventType EventType { get; set; }

    [MaxLength(45)]
    public string? RemoteIp  { get; set; }

    [Column(TypeName = "nvarchar(max)")]
    public string? Payload   { get; set; }

    [MaxLength(500)]
    public string? Message   { get; set; }
}
