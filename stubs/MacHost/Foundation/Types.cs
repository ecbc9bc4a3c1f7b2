// Stands in for the Foundation value types the Mac files use: NSString, NSUrl, NSData,
// NSDictionary, NSError and NSErrorException.
using System.Text;

namespace Foundation;

public enum NSStringEncoding : ulong
{
    UTF8 = 4,
}

public class NSString : NSObject
{
    private readonly string _value;

    public NSString(string value) => _value = value;

    /// <summary>
    /// The encoding argument is ignored and bytes always decode as UTF-8. Invalid bytes become
    /// replacement characters here, where the system returns null.
    /// </summary>
    public static NSString? FromData(NSData data, NSStringEncoding encoding)
    {
        return new NSString(Encoding.UTF8.GetString(data.ToArray()));
    }

    public static explicit operator string(NSString value) => value._value;

    public static bool operator ==(NSString? a, NSString? b) => a?._value == b?._value;

    public static bool operator !=(NSString? a, NSString? b) => !(a == b);

    public override bool Equals(object? obj) => obj is NSString other && other._value == _value;

    public override int GetHashCode() => _value.GetHashCode();

    public override string ToString() => _value;
}

public class NSUrl : NSObject
{
    public NSUrl(string urlString) => AbsoluteString = urlString;

    public string? AbsoluteString { get; }

    public override string ToString() => AbsoluteString ?? string.Empty;
}

public class NSData : NSObject
{
    private readonly byte[] _bytes;

    private NSData(byte[] bytes) => _bytes = bytes;

    public static NSData FromArray(byte[] buffer) => new NSData((byte[])buffer.Clone());

    /// <summary>
    /// The encoding argument is ignored here too; the text is always stored as UTF-8.
    /// </summary>
    public static NSData FromString(string s, NSStringEncoding encoding) => new NSData(Encoding.UTF8.GetBytes(s));

    public ulong Length => (ulong)_bytes.Length;

    public byte[] ToArray() => (byte[])_bytes.Clone();
}

public class NSDictionary : NSObject
{
}

public class NSError : NSObject
{
    public NSError(NSString domain, long code, string description)
    {
        Domain = domain;
        Code = code;
        LocalizedDescription = description;
    }

    public NSString Domain { get; }

    public long Code { get; }

    public string LocalizedDescription { get; }

    public override string ToString() => LocalizedDescription;
}

public class NSErrorException : Exception
{
    public NSErrorException(NSError error) : base(error.LocalizedDescription) => Error = error;

    public NSError Error { get; }
}
