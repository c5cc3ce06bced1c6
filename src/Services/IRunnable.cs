namespace MelbeMex.Sys.Services
{
    /// <summary>
    /// Provides an interface for a class's Run( ) method
    /// </summary>
    public interface IRunnable
    {
        /// <summary>
        /// Runs the implementing object's main work.
        /// </summary>
        void Run();
    }
}
