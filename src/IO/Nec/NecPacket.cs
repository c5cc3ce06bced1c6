using log4net;

namespace MelbeMex.Sys.IO.Nec
{
    /// <summary>
    /// Set handled to true to mark the packet as consumed by this handler.
    /// </summary>
    public delegate void PacketHandler(NECPacket necPacket, ref bool handled);

    /// <summary>
    /// A packet of the NEC device protocol.
    /// </summary>
    public class NECPacket
    {
    }

}
