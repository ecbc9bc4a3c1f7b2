using DataModels.Enums;
using DataModels.EntityModels.Commercial;
using DataModels.EntityModels.NetworkAppliances;
using DataModels.EntityModels.PhoneSystemRouting;
using DataModels.EntityModels.Platform.Acs;
using DataModels.EntityModels.Platform.CallingPoints;
using DataModels.EntityModels.Platform.Directories;
using DataModels.EntityModels.Platform.SystemModules;

namespace DataModels.EntityModels.Platform;

public class Recording
{
    public Guid Id { get; set; }
    public Guid PhoneSystemId { get; set; }
    public DateTime RecordedAtUtc { get; set; }
    public Guid CallId { get; set; }
    public Guid VoicemailItemId { get; set; }
    public virtual CallTranscript? CallTranscript { get; set; }
    public virtual ICollection<RecordingAccessLog> AccessLogs { get; set; } = new List<RecordingAccessLog>();
}
