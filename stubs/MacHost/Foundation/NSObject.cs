// Stands in for Foundation's NSObject and the registration attributes of .NET for Mac Catalyst.
// An object gets a handle that ObjCRuntime.Runtime.GetNSObject maps back to it; [Export] names the
// selector a method answers, which the host uses to deliver messages sent to the object.
using System.Reflection;

namespace Foundation;

[AttributeUsage(AttributeTargets.Class)]
public sealed class RegisterAttribute : Attribute
{
    public RegisterAttribute(string name) => Name = name;

    public string Name { get; }
}

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor)]
public sealed class ExportAttribute : Attribute
{
    public ExportAttribute(string selector) => Selector = selector;

    public string Selector { get; }
}

public class NSObject : IDisposable, IEquatable<NSObject>
{
    public NSObject()
    {
        Handle = ObjCRuntime.Runtime.Register(this);
    }

    public IntPtr Handle { get; private set; }

    /// <summary>
    /// Finds the method that carries [Export(selector)] on this object's class, so a message sent to
    /// the handle reaches it the way the Objective-C runtime would.
    /// </summary>
    internal MethodInfo? FindExport(string selector)
    {
        foreach (var method in GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            if (method.GetCustomAttribute<ExportAttribute>()?.Selector == selector)
                return method;
        }
        return null;
    }

    public bool Equals(NSObject? other) => other is not null && other.Handle == Handle;

    public override bool Equals(object? obj) => obj is NSObject other && Equals(other);

    public override int GetHashCode() => Handle.GetHashCode();

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (Handle != IntPtr.Zero)
        {
            ObjCRuntime.Runtime.Unregister(Handle);
            Handle = IntPtr.Zero;
        }
    }
}
