using System;

namespace MelbeMex.Sys.IO.Network
{
    /// <summary>
    /// Details of received network data, passed to ReceiveDelegate.
    /// </summary>
    public class ReceiveArgs : EventArgs
    {
    }
}
