namespace DataModels.ApiModels.CallState;

/// <summary>
/// Broad category of call, set at call start and immutable for the life of the call.
/// Drives provisioner behaviour - shared infrastructure for external-leg calls,
/// per-call infrastructure for internal extension-to-extension calls.
/// </summary>
public enum RoutingType
{
    /// <summary>
    /// There are no explicit values, so each member's number is its position. Reordering changes
    /// any stored or transmitted integer.
    /// </summary>
    InboundFlow,
    InternalCall,
    OutboundPstn,
    FeatureCode
}
