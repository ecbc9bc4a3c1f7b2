using System.ComponentModel;

namespace DataModels.Enums;

/// <summary>
/// Represents the types of assets that can be linked to a service.
/// Ported from Flask: blueprints/customers/routes.py servicetype() (lines 1049-1156)
/// 
/// Flask asset types:
/// - extension: Extension/Seat (telephony)
/// - sim: SIM card (mobile)
/// - pstn: PSTN Number (telephony)
/// - single_line: Single Line (telephony)
/// - fttx: FTTx Circuit (broadband)
/// - eth: Ethernet Circuit (broadband)
/// </summary>
public enum ServiceAssetType
{
    /// <summary>
    /// Service has no asset linkage
    /// </summary>
    [Description("Unspecified")]
    Unspecified = 0,

    /// <summary>
    /// Extension/Seat asset (telephony service)
    /// Flask: service_trunk_type = 'extension', service_extension_id
    /// </summary>
    [Description("Extension")]
    Extension = 1,

    /// <summary>
    /// SIM card asset (mobile service)
    /// Flask: service_trunk_type = 'sim', service_mobile_sim_id
    /// </summary>
    [Description("SIM")]
    SIM = 2,

    /// <summary>
    /// PSTN Number asset (telephony service)
    /// Flask: service_trunk_type = 'pstn', service_pstn_id
    /// </summary>
    [Description("PSTN Number")]
    PstnNumber = 3,

    /// <summary>
    /// Single Line asset (telephony service)
    /// Flask: service_trunk_type = 'single_line', service_single_line_id
    /// </summary>
    [Description("Single Line")]
    SingleLine = 4,

    /// <summary>
    /// FTTx Circuit asset (broadband service)
    /// Flask: service_trunk_type = 'fttx'
    /// </summary>
    [Description("FTTx Circuit")]
    FttxCircuit = 100,

    /// <summary>
    /// Ethernet Circuit asset (broadband service)
    /// Flask: service_trunk_type = 'eth'
    /// </summary>
    [Description("Ethernet Circuit")]
    EthernetCircuit = 101
}
