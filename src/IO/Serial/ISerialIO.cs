/*
 * Contract for a disposable serial port wrapper: callers send bytes with TxBytes, and received
 * data and exceptions come back through the settable callback properties.
 */
using System;

namespace MelbeMex.Sys.IO.Serial
{
    public delegate void SerialIORxHandler(ISerialIO sender, byte [] data);
    public delegate void SerialIOErrorHandler(ISerialIO sender, Exception ex);

    public interface ISerialIO : IDisposable
    {
        void TxBytes(byte[] data);

        SerialIORxHandler RxHandler { set; get; }

        SerialIOErrorHandler ErrorHandler { set; get; }
    }
}
