namespace Softphone.Shared.Models;

/// <summary>
/// A colour theme (brand) the app applies to its resources. Colours are hex strings; the defaults
/// are the app's own palette (Resources/Styles/Colors.xaml).
/// </summary>
public class AppTheme
{
    public string Id { get; set; } = "default";
    public string Name { get; set; } = string.Empty;
    /// <summary>Set for a partner's brand; its saved file is named after it.</summary>
    public Guid? PartnerId { get; set; }

    public string Primary { get; set; } = "#0EA5E9";
    public string PrimaryDark { get; set; } = "#0284C7";
    public string PrimaryLight { get; set; } = "#38BDF8";
    public string PrimarySubtle { get; set; } = "#E0F2FE";
    public string PrimaryHover { get; set; } = "#0284C7";
    public string Secondary { get; set; } = "#8B5CF6";
    public string SecondaryLight { get; set; } = "#A78BFA";
    public string Tertiary { get; set; } = "#10B981";
    public string TertiaryLight { get; set; } = "#34D399";
    public string Success { get; set; } = "#10B981";
    public string Warning { get; set; } = "#F59E0B";
    public string Error { get; set; } = "#EF4444";
    public string Info { get; set; } = "#0EA5E9";
    public string CallGreen { get; set; } = "#10B981";
    public string CallRed { get; set; } = "#EF4444";
    public string CallOrange { get; set; } = "#F59E0B";
    public string Surface { get; set; } = "#FFFFFF";
    public string SurfaceVariant { get; set; } = "#F9FAFB";
    public string Background { get; set; } = "#F3F4F6";
    public string TextPrimary { get; set; } = "#111827";
    public string TextSecondary { get; set; } = "#4B5563";
    public string TextTertiary { get; set; } = "#9CA3AF";
    public string TextOnPrimary { get; set; } = "#FFFFFF";
    public string BorderLight { get; set; } = "#E5E7EB";
    public string BorderMedium { get; set; } = "#D1D5DB";
    public string BorderDark { get; set; } = "#9CA3AF";
}
