namespace DataModels.EntityModels.Platform.CallingPoints;

/// <summary>
/// A voicemail box; the calling point it answers for is CallingPoint.
/// </summary>
public class Voicemail : CallingPoint
{
    public virtual CallingPoint? CallingPoint { get; set; }
}
