namespace DataModels.ApiModels.SoftPhone;

public class InitiateCallRequest
{
    public Guid AccountId { get; set; }
    public string ToNumber { get; set; } = string.Empty;
    public string? DisplayName { get; set; }
}

public class InitiateCallResponse
{
    public string? CallId { get; set; }
}

/// <summary>An action on a call in progress (answer, hold, transfer, DTMF, ...).</summary>
public class CallActionRequest
{
    public Guid CallId { get; set; }
    public CallAction Action { get; set; }
    public string? TransferTarget { get; set; }
    public string? DtmfTones { get; set; }
}

public class CallHistoryRequest
{
}

public class CallHistoryResponse
{
}

public class CallDetailsDto
{
}

/// <summary>A call's detail as the call history API returns it.</summary>
public class CallDetailDto
{
    public string? TranscriptSummary { get; set; }
    public string? Sentiment { get; set; }
}

/// <summary>A call's transcript as the call history API returns it.</summary>
public class CallTranscriptDto
{
    public string? LanguageCode { get; set; }
    /// <summary>0 to 1; null when the recogniser gave none.</summary>
    public double? ConfidenceScore { get; set; }
    public string? FullTranscript { get; set; }
    public List<TranscriptSegment> Segments { get; set; } = new();
}
