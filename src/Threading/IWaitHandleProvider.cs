/*
 * Contract for an object that exposes a WaitHandle that callers can wait on.
 */
using System.Threading;

namespace MelbeMex.Sys.Threading
{
    public interface IWaitHandleProvider
    {
        WaitHandle WaitHandle { get; }
    }
}
