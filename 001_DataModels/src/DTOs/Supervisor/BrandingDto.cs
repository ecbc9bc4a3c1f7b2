/*
 * Sealed positional record of branding strings plus an organisation id, compared by value and
 * fixed once constructed.
 */
namespace DataModels.DTOs.Supervisor;

public sealed record BrandingDto(
    string Name,
    string PrimaryHex,
    string PrimaryDarkHex,
    string OnPrimaryHex,
    string LogoSource,
    string SupportPhone,
    string SupportEmail,
    Guid InstallerOrgId);
