/*
 * Lifecycle contract for a hosted guest; Stop receives the exception that caused an abnormal
 * shutdown.
 */
using System;

namespace MelbeMex.Sys.Runtime.Hosting
{
    public interface IGuest
    {
        void Start();
        void Pause();
        void Resume();
        void Stop(Exception abnormalShutdownEx);
    }
}
