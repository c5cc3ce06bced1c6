/*
 * Named integer codes for the NEC protocol: message byte values, message type values, an
 * NEC-specific message type, and single-bit flags.
 */
namespace MelbeMex.Sys.IO.Nec
{
    public enum MessageByte : int
    {
        DataWithAck = 0x01,
        DataNoAck = 0x02,
        EOT = 0x04,
        ACK = 0x05
    }

    public enum MessageType : int
    {
        CE_PRIVATE_COMMAND = 0x0B,
        NEC_PRIVATE_COMMAND = 0x0C,
        ID_CONFIG_SET = 0xDA      
    }

    public enum NECMessageType : int
    {
        NEC_HEARTBEAT = 0x31
    }

    /// <summary>
    /// Each fN is the single bit 1 &lt;&lt; (N-1), so f1 is 0x1 and f16 is 0x8000; members combine
    /// with bitwise OR, and Clear (0) means no bit is set.
    /// </summary>
    public enum BitFlag : uint
    {
        Clear = 0,
        f1 = 0x1,
        f2 = 0x2,
        f3 = 0x4,
        f4 = 0x8,
        f5 = 0x10,
        f6 = 0x20,
        f7 = 0x40,
        f8 = 0x80,
        f9 = 0x100,
        f10 = 0x200,
        f11 = 0x400,
        f12 = 0x800,
        f13 = 0x1000,
        f14 = 0x2000,
        f15 = 0x4000,
        f16 = 0x8000
    }

}
