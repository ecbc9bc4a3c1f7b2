// Stands in for the Mac Catalyst shape of MAUI's PickerHandler and EntryHandler as MauiProgram
// names them: on the Mac their platform view is a UITextField, which plain net10.0's handlers
// (platform view: object) do not give. They sit in the program's namespace so that its names
// resolve to them ahead of Microsoft.Maui.Handlers. Mappings appended here are kept with the
// standard view mappings chained below them; no picker or entry gets a native view on this host,
// so they are never applied.
using Microsoft.Maui;
using UIKit;

namespace Softphone.Desktop;

public interface IPickerHandler : IViewHandler
{
    new IPicker VirtualView { get; }

    new UITextField PlatformView { get; }
}

public interface IEntryHandler : IViewHandler
{
    new IEntry VirtualView { get; }

    new UITextField PlatformView { get; }
}

public static class PickerHandler
{
    public static IPropertyMapper<IPicker, IPickerHandler> Mapper { get; } =
        new PropertyMapper<IPicker, IPickerHandler>(Microsoft.Maui.Handlers.ViewHandler.ViewMapper);
}

public static class EntryHandler
{
    public static IPropertyMapper<IEntry, IEntryHandler> Mapper { get; } =
        new PropertyMapper<IEntry, IEntryHandler>(Microsoft.Maui.Handlers.ViewHandler.ViewMapper);
}
