namespace DataModels.ApiModels.SoftPhone;

/// <summary>
/// One spoken passage of a call transcript: who spoke, when (seconds from the start of the
/// recording) and what was said, with the recogniser's confidence when it gave one.
/// </summary>
public class TranscriptSegment
{
    public string Speaker { get; set; } = string.Empty;

    public double StartTime { get; set; }

    public double EndTime { get; set; }

    public string Text { get; set; } = string.Empty;

    /// <summary>
    /// 0 to 1; null when the recogniser gave none.
    /// </summary>
    public double? Confidence { get; set; }
}
