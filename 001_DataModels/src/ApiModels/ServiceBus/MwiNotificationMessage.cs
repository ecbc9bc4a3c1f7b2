using System.Text.Json.Serialization;

namespace DataModels.ApiModels.ServiceBus;

/// <summary>
/// Message sent by Call Agent to trigger MWI (Message Waiting Indicator) notification.
/// Contains new/old message counts for SIP NOTIFY to subscribed extensions.
/// Uses Azure Table Storage for fast polling by Call Agent instances.
/// </summary>
public class MwiNotificationMessage : CallAgentMessage
{
    /// <summary>
    /// The discriminator string is fixed per type, so renaming it changes which handler a published
    /// message reaches.
    /// </summary>
    public override string MessageType => "MwiNotification";

    /// <summary>
    /// Extension number (AOR) that should receive the notification
    /// </summary>
    [JsonPropertyName("extensionNumber")]
    public string ExtensionNumber { get; set; } = string.Empty;

    /// <summary>
    /// SIP domain for the subscriber (e.g., org.example.com, or a carrier SIP domain)
    /// Used to construct AOR when looking up subscriptions from Azure Table Storage.
    /// </summary>
    [JsonPropertyName("sipDomain")]
    public string SipDomain { get; set; } = string.Empty;

    /// <summary>
    /// Count of new/unread messages
    /// </summary>
    [JsonPropertyName("newMessageCount")]
    public int NewMessageCount { get; set; }

    /// <summary>
    /// Count of old/read messages
    /// </summary>
    [JsonPropertyName("oldMessageCount")]
    public int OldMessageCount { get; set; }
}
