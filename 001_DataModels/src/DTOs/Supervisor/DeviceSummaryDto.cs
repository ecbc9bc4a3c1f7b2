/*
 * Immutable positional record bundling a device's identity, owning organisations, online and panel
 * state, and open-zone and recent-alert counts.
 */
using System;

namespace DataModels.DTOs.Supervisor;

public sealed record DeviceSummaryDto(
    Guid Id,
    string Name,
    string SerialNumber,
    ApplicationKind ApplicationKind,
    DeviceStatus Status,
    Guid InstallerOrgId,
    Guid? ArcOrgId,
    Guid? SiteId,
    bool IsOnline,
    PanelState PanelState,
    int OpenZoneCount,
    int RecentAlertCount);
