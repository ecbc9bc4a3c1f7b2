/*
 * Declares five voicemail body types of the softphone API, each without members.
 */
namespace DataModels.ApiModels.SoftPhone;

public class VoicemailListRequest
{
}

public class VoicemailListResponse
{
}

public class VoicemailDto
{
}

public class VoicemailStatusUpdateRequest
{
}

public class VoicemailTranscriptionDto
{
}
