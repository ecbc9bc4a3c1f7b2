// Stands in for the Objective-C runtime bindings (ObjCRuntime) of .NET for Mac Catalyst: class and
// selector handles by name, and the table that maps an object handle back to its managed wrapper.
using System.Collections.Concurrent;
using Foundation;

namespace ObjCRuntime;

public static class Class
{
    private static readonly ConcurrentDictionary<string, IntPtr> _handles = new();
    private static readonly ConcurrentDictionary<IntPtr, string> _names = new();
    private static long _next = 0x10000;

    /// <summary>
    /// Every name gets one handle for the life of the process, so repeated lookups compare equal.
    /// </summary>
    public static IntPtr GetHandle(string name)
    {
        return _handles.GetOrAdd(name, n =>
        {
            var handle = (IntPtr)Interlocked.Add(ref _next, 16);
            _names[handle] = n;
            return handle;
        });
    }

    internal static string? Lookup(IntPtr handle) => _names.TryGetValue(handle, out var name) ? name : null;
}

public static class Selector
{
    private static readonly ConcurrentDictionary<string, IntPtr> _handles = new();
    private static readonly ConcurrentDictionary<IntPtr, string> _names = new();
    private static long _next = 0x20000000;

    public static IntPtr GetHandle(string name)
    {
        return _handles.GetOrAdd(name, n =>
        {
            var handle = (IntPtr)Interlocked.Add(ref _next, 16);
            _names[handle] = n;
            return handle;
        });
    }

    internal static string? Lookup(IntPtr handle) => _names.TryGetValue(handle, out var name) ? name : null;
}

public static class Runtime
{
    private static readonly ConcurrentDictionary<IntPtr, WeakReference<NSObject>> _objects = new();
    private static long _next = 0x40000000;

    public static NSObject? GetNSObject(IntPtr handle)
    {
        return _objects.TryGetValue(handle, out var weak) && weak.TryGetTarget(out var obj) ? obj : null;
    }

    public static T? GetNSObject<T>(IntPtr handle) where T : NSObject => GetNSObject(handle) as T;

    internal static IntPtr Register(NSObject obj)
    {
        var handle = (IntPtr)Interlocked.Add(ref _next, 16);
        _objects[handle] = new WeakReference<NSObject>(obj);
        return handle;
    }

    internal static void Unregister(IntPtr handle) => _objects.TryRemove(handle, out _);
}
