/*
 * Creates auto-reset and manual-reset events and waits on one or several of them, with or without
 * a timeout. Each wait reports its outcome as a WaitResult.
 */
namespace MelbeMex.Sys.Threading
{
    /// <summary>
    /// Creates reset events and waits on them.
    /// </summary>
    public interface IEventFactory
    {
        IResetEvent CreateAutoResetEvent(bool initialState);
        IResetEvent CreateManualResetEvent(bool initialState);
        WaitResult WaitOne(IResetEvent oneEvent);
        WaitResult WaitOne(IResetEvent oneEvent, int timeOutMs);
        WaitResult WaitAny(IResetEvent[] events, int timeOutMs);
        WaitResult WaitAny(IResetEvent[] events);
    }
}
