namespace DataModels.ApiModels.FunctionOrchestrator
{
    /// <summary>
    /// One recorded execution of a registered function.
    /// </summary>
    public class FunctionExecutionRecord
    {
    }

    /// <summary>
    /// Execution counts of a function app or function.
    /// </summary>
    public class ExecutionStatistics
    {
    }

    /// <summary>
    /// A function registered with a function app.
    /// </summary>
    public class RegisteredFunction
    {
    }

    /// <summary>
    /// Resource use of the orchestrator host.
    /// </summary>
    public class ResourceUtilization
    {
    }

    /// <summary>
    /// Status counts of the function apps.
    /// </summary>
    public class AppStatusSummary
    {
    }
}
