namespace MelbeMex.Sys.Runtime.Execution
{
    /// <summary>
    /// The provider's context handed to a running task.
    /// </summary>
    public interface IExecutionContext
    {
    }
}
