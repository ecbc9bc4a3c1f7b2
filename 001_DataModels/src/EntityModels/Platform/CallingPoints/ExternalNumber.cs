namespace DataModels.EntityModels.Platform.CallingPoints;

/// <summary>
/// A number outside the platform that calls can be sent to.
/// </summary>
public class ExternalNumber : CallingPoint
{
}
