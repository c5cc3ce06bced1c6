using System;

namespace MelbeMex.Sys.IO.Network
{
    /// <summary>
    /// Details of a network error, passed to ErrorDelegate.
    /// </summary>
    public class ErrorArgs : EventArgs
    {
    }
}
