namespace DataModels.DTOs;

/// <summary>
/// Data transfer object for organisation branding configuration.
/// </summary>
public class OrganisationBrandingDto
{
    /// <summary>
    /// The organisation identifier.
    /// </summary>
    public Guid OrganisationId { get; set; }

    /// <summary>
    /// The organisation's display name.
    /// </summary>
    public string? OrganisationName { get; set; }

    /// <summary>
    /// Relative path to the logo for light backgrounds.
    /// </summary>
    public string? LogoLightPath { get; set; }

    /// <summary>
    /// Relative path to the logo for dark backgrounds.
    /// </summary>
    public string? LogoDarkPath { get; set; }

    /// <summary>
    /// Relative path to the favicon.
    /// </summary>
    public string? FaviconPath { get; set; }

    /// <summary>
    /// Primary brand colour as a hex value (e.g. "#E22927").
    /// </summary>
    public string? PrimaryColor { get; set; }

    /// <summary>
    /// Secondary brand colour as a hex value.
    /// </summary>
    public string? SecondaryColor { get; set; }

    /// <summary>
    /// Customer support phone number.
    /// </summary>
    public string? SupportPhone { get; set; }

    /// <summary>
    /// Customer support email address.
    /// </summary>
    public string? SupportEmail { get; set; }

    /// <summary>
    /// Custom CSS overrides for the portal.
    /// </summary>
    public string? CustomCss { get; set; }

    /// <summary>
    /// The branded portal name.
    /// </summary>
    public string? PortalName { get; set; }

    /// <summary>
    /// Email sender address for branded communications.
    /// </summary>
    public string? EmailSenderAddress { get; set; }

    /// <summary>
    /// Display name for branded email senders.
    /// </summary>
    public string? EmailSenderName { get; set; }

    /// <summary>
    /// Indicates whether the branding is inherited from a parent organisation
    /// rather than configured directly on this organisation.
    /// </summary>
    public bool IsInherited { get; set; }
}
