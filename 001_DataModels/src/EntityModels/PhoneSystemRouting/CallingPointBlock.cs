using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DataModels.ApiModels;
using RoutingFlow = DataModels.ApiModels.RoutingFlow;
using DataModels.EntityModels.Platform;
using DataModels.EntityModels.Platform.CallingPoints;

namespace DataModels.EntityModels.PhoneSystemRouting;

public class CallingPointBlock : SystemRoutingBlock
{
    /// <summary>
    /// Reference to the target calling point (Extension, ExternalNumber, etc.)
    /// </summary>
    public Guid CallingPointId { get; set; }
    
    /// <summary>
    /// Navigation property to the referenced calling point
    /// </summary>
    public virtual CallingPoint CallingPoint { get; set; } = null!;
    
    /// <summary>
    /// Whether to forward to voicemail when calling point is unavailable (Extension only)
    /// </summary>
    public bool EnableVoicemail { get; set; } = true;
    
    /// <summary>
    /// Get the referenced calling point (non-mapped property for compatibility)
    /// </summary>
    [NotMapped]
    public CallingPoint ReferencedCallingPoint => CallingPoint;
    
    public override RoutingDecision HandleCall(ActiveInboundCall call)
    {
        // CallingPoint routing is terminal - control passes to the calling point
        return RoutingDecision.Terminal();
    }
    
    /// <summary>
    /// Get dynamic output labels based on calling point type and configuration
    /// </summary>
    public override Dictionary<string, string> GetOutputLabels()
    {
        // This returns an empty dictionary for every target that is not an Extension. For an
        // Extension it is also empty when voicemail is both enabled and available.
        var labels = new Dictionary<string, string>();
        
        // Only Extensions can have outgoing connections (no-answer path)
        if (CallingPoint is Extension)
        {
            // If voicemail is disabled/unavailable, no-answer leads to next step
            if (!HasVoicemailAvailable() || !EnableVoicemail)
            {
                labels["no-answer"] = "No Answer / Busy";
            }
        }
        
        // ExternalNumber and Voicemail have no outgoing connections (terminal)
        return labels;
    }
    
    /// <summary>
    /// Override to provide correct outputs for database storage
    /// Only extensions can have outwards connections (no-answer path)
    /// </summary>
    public override List<RoutingFlow.RoutingOutput> GetRoutingOutputs()
    {
        // Only extensions can have outwards connections (no-answer path)
        if (CallingPoint is Extension)
        {
            // Only extensions without voicemail available can have outwards connections
            if (!HasVoicemailAvailable() || !EnableVoicemail)
            {
                return new List<RoutingFlow.RoutingOutput>
                {
                    new RoutingFlow.RoutingOutput(
                        key: "no-answer",
                        name: "No Answer / Busy",
                        order: 1,
                        style: "warning",
                        isFixed: false,
                        isConnectionRequired: false),
                };
            }
        }

        return new List<RoutingFlow.RoutingOutput>();
    }
    
    public override string GetRoutingBlockType()
    {
        // Return the specific type based on the referenced calling point
        if (CallingPoint == null)
            return "CallingPoint"; // Fallback
            
        if (CallingPoint is Extension)
            return "Extension";
        else if (CallingPoint is ExternalNumber)
            return "ExternalNumber";
        else if (CallingPoint.GetType().Name == "Voicemail")
            return "Voicemail";
        else
            return "CallingPoint"; // Generic fallback
    }
    
    public override bool CanHaveOutgoingConnections 
    {
        get
        {
            // Only extensions can have outgoing connections (no-answer path)
            // And only when voicemail is not available or disabled
            return CallingPoint is Extension && (!HasVoicemailAvailable() || !EnableVoicemail);
        }
    }
    
    public override List<string> ValidateConfiguration()
    {
        var errors = base.ValidateConfiguration();
        
        if (CallingPointId == Guid.Empty)
            errors.Add("Calling point must be specified");
            
        // The "== false" comparison skips this check when the navigation is not loaded, so an
        // unloaded target raises no error.
        if (CallingPoint?.IsActive == false)
            errors.Add("Target calling point is not active");
            
        return errors;
    }
    
    /// <summary>
    /// Get display name for UI purposes
    /// </summary>
    public string GetCallingPointDisplayName()
    {
        return CallingPoint?.DisplayName ?? $"Calling Point {CallingPointId}";
    }
    
    /// <summary>
    /// Get reference for UI purposes
    /// </summary>
    public string GetCallingPointReference()
    {
        return CallingPoint?.Reference ?? "Unknown";
    }
    
    /// <summary>
    /// Check if this calling point is currently available
    /// </summary>
    public bool IsCallingPointAvailable()
    {
        // Both an unloaded navigation and an inactive target count as unavailable. IsDeleted
        // values of null or false both count as not deleted.
        return CallingPoint?.IsActive == true && CallingPoint.IsDeleted != true;
    }
    
    /// <summary>
    /// Check if voicemail fallback is available (for Extensions)
    /// </summary>
    public bool HasVoicemailAvailable()
    {
        if (CallingPoint is Extension extension)
        {
            // Voicemail counts only when the id is set and the loaded Voicemail is not deleted. An
            // unloaded Voicemail navigation counts as unavailable.
            return extension.ExtensionVoicemailId.HasValue && 
                   extension.Voicemail is { IsDeleted: false };
        }
        return false;
    }
    
    public string GetConfigurationSummary()
    {
        var displayName = GetCallingPointDisplayName();
        var reference = GetCallingPointReference();
        return $"{displayName} ({reference})";
    }
    
    /// <summary>
    /// Get a user-friendly description of the calling point type.
    /// </summary>
    public string GetTypeDescription()
    {
        if (CallingPoint == null)
            return "Unknown Calling Point";
            
        // Extension is matched by type name here, not with "is" as elsewhere, so a proxy whose
        // type name differs returns "Unknown Calling Point".
        return CallingPoint switch
        {
            ExternalNumber => "External Number",
            _ when CallingPoint.GetType().Name == "Voicemail" => "Voicemail",
            _ when CallingPoint.GetType().Name == "Extension" => "Extension",
            _ => "Unknown Calling Point"
        };
    }
}
