using DataModels.EntityModels.Platform.CallingPoints;
using DataModels.EntityModels.Platform.SystemModules;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Platform;

#region ActiveInboundCall

/// <summary>
/// Represents the in-flight state of an inbound call that is currently in progress.
/// </summary>
public class ActiveInboundCall
{
    #region Properties

    /// <summary>
    /// Gets the unique identifier for this active call record. Auto-generated on instantiation and used as the
    /// correlation identifier for this call.
    /// </summary>
    public Guid Id { get; } = Guid.NewGuid();

    /// <summary>
    /// Gets or sets the phone number of the party that originated the call.
    /// </summary>
    public string? CallerId { get; set; }

    /// <summary>
    /// Gets the UTC timestamp at which call processing commenced.
    /// </summary>
    public DateTime CommencedAt { get; } = DateTime.UtcNow;

    /// <summary>
    /// Gets or sets the name of the current routing block within the call control block graph.
    /// Defines where in the monitored inbound call flow the call is currently positioned.
    /// </summary>
    public virtual string CurrentRoutingBlockName { get; set; } = string.Empty;

    /// <summary>
    /// Ordered history of what happened to this call; each event carries its own timestamp.
    /// </summary>
    public virtual ICollection<CallJourneyEvent> CallJourneyEvents { get; set; } = new List<CallJourneyEvent>();

    #endregion
}
#endregion

#region CallJourneyEvent

/// <summary>
/// Represents a single recorded event in the journey of a monitored inbound call.
/// </summary>
public class CallJourneyEvent
{
    #region Properties

    /// <summary>
    /// Gets the unique identifier for this event record. Auto-generated on instantiation and used as the database key.
    /// </summary>
    public Guid Id { get; } = Guid.NewGuid();
    /// <summary>
    /// Gets the UTC timestamp at which this event was recorded.
    /// </summary>
    public DateTime Timestamp { get; } = DateTime.UtcNow;

    /// <summary>
    /// Gets or sets the event that occurred during call processing (e.g. CallStarted, ModuleTransferToDefault,
    /// ModuleCall.Success, TransferCall.Success, Hangup). Free-text; no constraint on vocabulary.
    /// </summary>
    public string Event { get; set; } = string.Empty;

    #endregion
}
#endregion
