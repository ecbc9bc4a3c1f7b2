/*
 * Ties an alert to one required supervisor device, stamps its creation in UTC, and keeps an active
 * flag beside an optional acknowledging user.
 */
namespace DataModels.EntityModels.Platform;

/// <summary>
/// An alert raised by a supervisor device.
/// </summary>
public class SupervisorAlert
{
    public Guid Id { get; set; }
    public virtual SupervisorDevice? SupervisorDevice { get; set; }
    public virtual ApplicationUser? AcknowledgedByUser { get; set; }
    public Guid SupervisorDeviceId { get; set; }
    public DateTime CreatedAtUtc { get; set; }
    public bool IsActive { get; set; }
    public string? AcknowledgedByUserId { get; set; }
}
