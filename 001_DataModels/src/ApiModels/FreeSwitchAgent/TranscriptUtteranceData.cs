namespace DataModels.ApiModels.FreeSwitchAgent
{
    /// <summary>
    /// One utterance of a transcript with its speaker.
    /// </summary>
    public class TranscriptUtteranceData
    {
    }
}
