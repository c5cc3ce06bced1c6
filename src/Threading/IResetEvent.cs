namespace MelbeMex.Sys.Threading
{
    /// <summary>
    /// An event that can be set, reset and waited on.
    /// </summary>
    public interface IResetEvent
    {
        void Set();
        void Reset();
        void Close();
        WaitResult WaitOne();
        WaitResult WaitOne(int timeout);
    }
}
