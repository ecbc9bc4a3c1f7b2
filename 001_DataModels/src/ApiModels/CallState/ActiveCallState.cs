namespace DataModels.ApiModels.CallState;

/// <summary>
/// State of a call while a system module processes it.
/// </summary>
public class ActiveCallState
{
}
