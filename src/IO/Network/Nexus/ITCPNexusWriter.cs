/*
 * Contract for writing byte arrays to a connection, returning an int per write, and for closing
 * it.
 */
namespace MelbeMex.Sys.IO.Network.Nexus
{
    public interface ITcpNexusWriter
    {
        int Write(byte[] data);
        void Close();
    }
}
