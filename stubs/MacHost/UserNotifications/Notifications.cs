// Stands in for the Mac's notification centre behind UserNotifications: a request added is
// delivered at once (no trigger) by printing its title and body to the console, and is kept in
// the delivered list.
using Foundation;

namespace UserNotifications;

public class UNNotificationContent : NSObject
{
    public string Title { get; protected set; } = string.Empty;

    public string Body { get; protected set; } = string.Empty;

    public UNNotificationSound? Sound { get; protected set; }
}

public class UNMutableNotificationContent : UNNotificationContent
{
    public new string Title
    {
        get => base.Title;
        set => base.Title = value;
    }

    public new string Body
    {
        get => base.Body;
        set => base.Body = value;
    }

    public new UNNotificationSound? Sound
    {
        get => base.Sound;
        set => base.Sound = value;
    }
}

public class UNNotificationSound : NSObject
{
    public static UNNotificationSound Default { get; } = new();
}

public class UNNotificationTrigger : NSObject
{
}

public class UNNotificationRequest : NSObject
{
    private UNNotificationRequest(string identifier, UNNotificationContent content, UNNotificationTrigger? trigger)
    {
        Identifier = identifier;
        Content = content;
        Trigger = trigger;
    }

    public string Identifier { get; }

    public UNNotificationContent Content { get; }

    public UNNotificationTrigger? Trigger { get; }

    public static UNNotificationRequest FromIdentifier(string identifier, UNNotificationContent content, UNNotificationTrigger? trigger)
    {
        return new UNNotificationRequest(identifier, content, trigger);
    }
}

public class UNUserNotificationCenter : NSObject
{
    private readonly List<UNNotificationRequest> _delivered = new();

    public static UNUserNotificationCenter Current { get; } = new();

    public UNNotificationRequest[] Delivered
    {
        get { lock (_delivered) return _delivered.ToArray(); }
    }

    /// <summary>
    /// Delivery here checks nothing, whereas on the Mac a notification is shown only after the user
    /// has allowed the app to post them.
    /// </summary>
    public void AddNotificationRequest(UNNotificationRequest request, Action<NSError>? completionHandler)
    {
        lock (_delivered)
        {
            _delivered.RemoveAll(r => r.Identifier == request.Identifier);
            _delivered.Add(request);
        }
        Console.WriteLine($"[MacHost] notification: {request.Content.Title} - {request.Content.Body.Replace('\n', ' ')}");
        completionHandler?.Invoke(null!);
    }
}
