using System;
using System.Threading.Tasks;
using DataModels.ApiModels.SoftPhone;

namespace Softphone.Shared.Services
{
    /// <summary>
    /// Service for call history API calls to the PortalApp backend.
    /// </summary>
    public interface ICallHistoryApiService
    {
        /// <summary>
        /// Gets detailed call information including interactions and recording URL.
        /// </summary>
        Task<CallDetailDto?> GetCallDetailAsync(Guid systemCallId, Guid? extensionId = null);

        /// <summary>
        /// Gets transcript for a call.
        /// </summary>
        Task<CallTranscriptDto?> GetCallTranscriptAsync(Guid systemCallId, Guid? extensionId = null);

        /// <summary>
        /// Gets a fresh recording URL (with new SAS token) for a call.
        /// </summary>
        Task<string?> GetRecordingUrlAsync(Guid systemCallId, Guid? extensionId = null);
    }
}
