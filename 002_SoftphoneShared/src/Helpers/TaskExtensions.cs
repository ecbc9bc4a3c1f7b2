using Microsoft.Extensions.Logging;

namespace Softphone.Shared.Helpers;

public static class TaskExtensions
{
    /// <summary>
    /// Lets a task run without awaiting it; a failure is logged instead of going unobserved.
    /// </summary>
    public static async void SafeFireAndForget(this Task task, ILogger? logger = null, string? operationName = null, bool continueOnCapturedContext = false)
    {
        try
        {
            await task.ConfigureAwait(continueOnCapturedContext);
        }
        catch (Exception ex)
        {
            logger?.LogError(ex, "{Operation} failed", operationName ?? "Background operation");
        }
    }
}
