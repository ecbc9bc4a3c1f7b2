/*
 * Holds four optional text fields (notes, recording link, transcript, AI summary) for updating a
 * CRM call activity.
 */
namespace DataModels.ApiModels.CRM
{
    /// <summary>
    /// Call activity update data
    /// </summary>
    public class CrmCallActivityUpdate
    {
        public string? Notes { get; set; }

        public string? RecordingUrl { get; set; }

        public string? Transcript { get; set; }

        public string? AiSummary { get; set; }
    }
}
