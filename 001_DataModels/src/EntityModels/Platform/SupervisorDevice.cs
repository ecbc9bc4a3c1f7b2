/*
 * Describes a device at an optional site, linked to optional installer and ArcOrg organisations,
 * the user who commissioned it, up to two SIMs, a client certificate and a signalling profile. Its
 * paths, path states, alerts and user assignments are child collections that point back at it.
 * Status and ProvisioningState are separate enums, so the device's operating state and its
 * provisioning progress are stored apart.
 */
using DataModels.Enums;
using DataModels.EntityModels.Commercial;

namespace DataModels.EntityModels.Platform;

/// <summary>
/// A supervisor (alarm/monitoring) device at a site: SIMs, certificate, paths and alerts.
/// </summary>
public class SupervisorDevice
{
    public Guid Id { get; set; }
    public virtual Site? Site { get; set; }
    public virtual Organisation? InstallerOrg { get; set; }
    public virtual Organisation? ArcOrg { get; set; }
    public virtual ApplicationUser? CommissionedByUser { get; set; }
    public Guid? InstallerOrgId { get; set; }
    public Guid? ArcOrgId { get; set; }
    /// <summary>
    /// The key for this link lives here in CertificateId, because SupervisorCertificate carries
    /// only a navigation back and no device id.
    /// </summary>
    public virtual SupervisorCertificate? Certificate { get; set; }
    /// <summary>
    /// There are two separate optional references to Sim, so a device may have no SIM, one SIM, or
    /// two.
    /// </summary>
    public virtual Sim? PrimarySim { get; set; }
    public virtual Sim? SecondarySim { get; set; }
    public string SerialNumber { get; set; } = string.Empty;
    public Guid? SiteId { get; set; }
    public SupervisorDeviceStatus Status { get; set; }
    public SupervisorProvisioningState ProvisioningState { get; set; }
    public virtual ICollection<DeviceUserAssignment> UserAssignments { get; set; } = new List<DeviceUserAssignment>();
    public virtual SignallingProfile? SignallingProfile { get; set; }
    public virtual ICollection<SupervisorPathState> PathStates { get; set; } = new List<SupervisorPathState>();
    public string? CommissionedByUserId { get; set; }
    public Guid? PrimarySimId { get; set; }
    public Guid? SecondarySimId { get; set; }
    public virtual ICollection<SupervisorAlert> Alerts { get; set; } = new List<SupervisorAlert>();
    public Guid? SignallingProfileId { get; set; }
    public virtual ICollection<SupervisorDevicePath> Paths { get; set; } = new List<SupervisorDevicePath>();
    public Guid? CertificateId { get; set; }
}
