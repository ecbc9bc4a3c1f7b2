namespace DataModels.EntityModels.Platform.CallingPoints;

public class ExternalNumber : CallingPoint
{
}
