/*
 * Walks up an element's parent chain and returns the nearest enclosing DesktopShellPage, or null
 * if there is none.
 */
using Microsoft.Maui.Controls;

namespace Softphone.Desktop.Views;

internal static class ContentViewExtensions
{
    public static DesktopShellPage? GetDesktopShell(this Element element)
    {
        // Starts at the parent, so an element that is itself a shell is skipped.
        for (var current = element.Parent; current is not null; current = current.Parent)
        {
            if (current is DesktopShellPage shell)
            {
                return shell;
            }
        }

        return null;
    }
}
