namespace DataModels.Enums;

/// <summary>
/// Stable alert codes emitted by device-side evaluators. These strings form a
/// versioned vocabulary, so renaming one is a breaking change. Add new codes; don't rename.
/// </summary>
public static class SupervisorHealthAlertCodes
{
    // Comms (one code per kind; MULTIPLE_PATHS_DOWN collapses into COMMS_TOTAL_LOSS).
    public const string AtsCategoryBreach           = "ATS_CATEGORY_BREACH";
    /// <summary>
    /// These strings are stored and compared as they stand, so case and spelling must stay exact. A
    /// loss of several paths is reported once as COMMS_TOTAL_LOSS, not per path.
    /// </summary>
    public const string CommsTotalLoss              = "COMMS_TOTAL_LOSS";
    public const string CommsPrimaryDown            = "COMMS_PRIMARY_DOWN";
    public const string CommsPathDownSupplementary  = "COMMS_PATH_DOWN_SUPPLEMENTARY";
    public const string CommsPathDegraded           = "COMMS_PATH_DEGRADED";
    public const string CommsPathUnstable           = "COMMS_PATH_UNSTABLE";

    // ATS compliance warnings.
    public const string AtsProfileUnsatisfiable     = "ATS_PROFILE_UNSATISFIABLE";
    /// <summary>
    /// New codes go at the end of their group. Existing strings never change, since stored and
    /// emitted alerts refer to them.
    /// </summary>
    public const string AtsReportingSlaBreach       = "ATS_REPORTING_SLA_BREACH";
    public const string AtsConfigUnconfirmed        = "ATS_CONFIG_UNCONFIRMED";
}
