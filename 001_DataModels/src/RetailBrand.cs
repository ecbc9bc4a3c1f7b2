using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;

namespace DataModels;

/// <summary>
/// A retailer brand. Used to identify source of receipts uploaded by user.
/// Brand's metadata determine receipt matching regular expr
/// </summary>
public class RetailBrand : IOwnerData
{
    /// <summary>
    /// auto assigned
    /// </summary>
    public int Id { get; set; } = 0;

    /// <summary>
    /// User who created this brand
    /// </summary>
    public string? OwnerUserId { get; set; }

    /// <summary>
    /// Print name
    /// </summary>
    public string Name { get; set; } = null!;

    /// <summary>
    /// Optional; no value is derived from Name in this class, so it can be null or differ from
    /// Name.
    /// </summary>
    public string? SanitizedName { get; set; }

    public string? LogoUrl { get; set; }

    /// <summary>
    /// Nullable, matching the nullable nvarchar(max) column the migration adds, so brands stored
    /// before that column existed load with null here.
    /// </summary>
    public string? GoogleAnalyticsId { get; set; }

    /// <summary>
    /// pseudo payee to show
    /// </summary>
    public string? Payee { get; set; }

    /// <summary>
    /// retailer's web site
    /// </summary>
    public string? Website { get; set; }

    /// <summary>
    /// The key names are used in the receipt parsing model and keep a fixed convention.
    /// In contrast, "NameOverride" and "TotalOverride" are optional fields used to 
    /// apply custom rules in the processing code. 
    /// </summary>
    public RetailerParserAttributes? Attributes { get; set; }

    /// <summary>
    /// Optional; null when no priority has been set for this brand.
    /// </summary>
    public ParsingSuccessPriority? ParsingSuccessPriority {get; set;} 

    /// <summary>
    /// Fixed order of attribute names by nameof, so renaming a RetailerParserAttributes property
    /// updates this list at compile time. The last four follow the "Ignore" marker.
    /// </summary>
    public static readonly string[]? DefaultAttributesOrder = [
        nameof(RetailerParserAttributes.DateRegularExpr),
        nameof(RetailerParserAttributes.TotalRegularExpr),
        nameof(RetailerParserAttributes.ItemPriceQuantity2RegularExpr),
        nameof(RetailerParserAttributes.ItemPriceQuantityRegularExpr),
        nameof(RetailerParserAttributes.ItemSimplePriceRegularExpr),
        nameof(RetailerParserAttributes.ItemCodePriceRegularExpr),
        nameof(RetailerParserAttributes.DateOverride),
        nameof(RetailerParserAttributes.TotalOverride),
        nameof(RetailerParserAttributes.NameOverride),
        // Ignore the following    
        nameof(RetailerParserAttributes.ItemWithPriceRegularExpr),
        nameof(RetailerParserAttributes.DiscountLineRegularExpr),
        nameof(RetailerParserAttributes.TaxLineRegularExpr),
        nameof(RetailerParserAttributes.DepositLineRegularExpr)];
}
