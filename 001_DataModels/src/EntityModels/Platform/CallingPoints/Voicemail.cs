namespace DataModels.EntityModels.Platform.CallingPoints;

public abstract class Voicemail : CallingPoint
{
    public virtual CallingPoint? CallingPoint { get; set; }
}
