/*
 * Lifecycle states of an execution task; Unknown is zero, so a default value reads as Unknown.
 */
namespace MelbeMex.Sys.Runtime.Execution
{
    public enum ExecutionState
    {
        Unknown = 0,
        New,
        Queued,
        Processing,
        Complete,
        Failed,
        Cancelled,
        Aborted
    }
}
