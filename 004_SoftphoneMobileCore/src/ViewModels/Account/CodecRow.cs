/*
 * Pairs each DTMF mode with its picker label, and wraps a codec definition as a bindable row. The
 * row carries its own enabled and top or bottom position flags, which notify bindings when they
 * change, while the name, description and codec are read straight from the definition.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DataModels.Enums;
using Softphone.Shared.Services.Codecs;

namespace Softphone.Mobile.Core.ViewModels.Account;

/// <summary>
/// A DTMF mode paired with the label shown for it in a picker.
/// </summary>
public sealed class DtmfModeOption
{
    public DtmfMode Mode { get; }
    public string Label { get; }

    public DtmfModeOption(DtmfMode mode, string label)
    {
        Mode = mode;
        Label = label;
    }

    /// <summary>
    /// Returning the label makes pickers that display items through ToString show the label, not
    /// the type name.
    /// </summary>
    public override string ToString() => Label;
}

public partial class CodecRow : ObservableObject
{
    /// <summary>
    /// The toolkit generates a public IsEnabled property from this field that raises change
    /// notifications, and the two flags below work the same way.
    /// </summary>
    [ObservableProperty]
    private bool _isEnabled;

    [ObservableProperty]
    private bool _isAtTop;

    [ObservableProperty]
    private bool _isAtBottom;

    public ICodecDefinition Definition { get; }

    public AudioCodec Codec => Definition.DomainCodec;
    public string DisplayName => Definition.DisplayName;
    public string Description => Definition.Description;

    public CodecRow(ICodecDefinition definition, bool isEnabled)
    {
        Definition = definition;
        // Writing the field instead of the generated property sets the starting value without
        // raising a change notification.
        _isEnabled = isEnabled;
    }
}
