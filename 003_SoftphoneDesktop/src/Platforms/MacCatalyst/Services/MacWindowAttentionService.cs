using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using ObjCRuntime;
using Softphone.Desktop.Services.Interfaces;

namespace Softphone.Desktop.Platforms.MacCatalyst.Services;

/// <summary>
/// Service for requesting window attention on macOS via the Dock.
/// Uses NSApplication.requestUserAttention to bounce the Dock icon until the user activates the app.
/// Uses objc_msgSend P/Invoke for native Obj-C calls.
/// </summary>
public class MacWindowAttentionService : IWindowAttentionService
{
    private readonly ILogger<MacWindowAttentionService>? _logger;

    public MacWindowAttentionService(ILogger<MacWindowAttentionService>? logger = null)
    {
        _logger = logger;
    }

    /// <summary>
    /// Requests Dock icon bounce via [NSApp requestUserAttention:].
    /// </summary>
    public void RequestAttention()
    {
        try
        {
            // Errors inside the queued lambda happen after this method has returned, so the catch
            // below does not see them.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                var sharedApp = (IntPtr)Class.GetHandle("NSApplication");
                var sharedApplicationSel = Selector.GetHandle("sharedApplication");
                var nsApp = objc_msgSend_IntPtr(sharedApp, sharedApplicationSel);
                if (nsApp == IntPtr.Zero) return;

                IntPtr requestUserAttentionSel = Selector.GetHandle("requestUserAttention:");
                // 0 = NSCriticalRequest
                objc_msgSend_IntPtr_IntPtr(nsApp, requestUserAttentionSel, (IntPtr)0);
                _logger?.LogDebug("Dock bounce requested (critical)");
            });
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Failed to request dock attention");
        }
    }

    /// <summary>
    /// Stops Dock bounce — macOS clears it automatically when the app is activated.
    /// </summary>
    public void CancelAttention()
    {
        // macOS cancels the critical request automatically on activation.
        // No explicit cancel API exists for critical requests.
    }

    // ----- objc_msgSend P/Invoke declarations -----

    [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
    private static extern IntPtr objc_msgSend_IntPtr(IntPtr receiver, IntPtr selector);

    [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
    private static extern IntPtr objc_msgSend_IntPtr_IntPtr(IntPtr receiver, IntPtr selector, IntPtr arg1);
}
