namespace MelbeMex.Sys.Runtime.Execution
{
    /// <summary>
    /// Runs execution tasks and reports when they finish or fail.
    /// </summary>
    public interface IExecutionProvider
    {
    }
}
