namespace MelbeMex.Sys.Runtime.Execution
{
    /// <summary>
    /// A task run by an execution provider.
    /// </summary>
    public interface IExecutionTask
    {
    }
}
