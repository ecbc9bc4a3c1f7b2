using System;
using System.Collections.Generic;

namespace DataModels.DTOs.Supervisor;

/// <summary>Resolved profile for the signed-in user.</summary>
public sealed record UserProfileDto(
    string UserId,
    string DisplayName,
    string Email,
    SupervisorPersona Personas,
    Guid? PrimaryEndUserOrgId,
    Guid? PrimaryInstallerOrgId,
    BrandingDto EffectiveBranding,
    IReadOnlyList<BrandingDto> AssociatedInstallers,
    bool PrimaryInstallerPinned);
