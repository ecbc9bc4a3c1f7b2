/*
 * Reasons a call left a queue; Answered is 0 and therefore the default.
 */
namespace DataModels.EntityModels.Platform;

public enum QueueExitReason
{
    Answered = 0,
    Abandoned = 1,
    Timeout = 2,
    Transferred = 3,
    QueueFull = 4,
    NoAgents = 5
}
