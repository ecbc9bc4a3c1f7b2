/*
 * Immutable record of a site's owner, address, dominant installer, and its device, online and
 * alert counts.
 */
using System;

namespace DataModels.DTOs.Supervisor;

public sealed record SiteDto(
    Guid Id,
    string Name,
    Guid EndUserOrgId,
    string AddressLine1,
    string? Town,
    string? Postcode,
    Guid DominantInstallerOrgId,
    int DeviceCount,
    int OnlineCount,
    int AlertCount);
