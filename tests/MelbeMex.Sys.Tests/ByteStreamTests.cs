/*
 * Checks that the byte stream writer and reader agree on every value and string format, in both
 * byte orders. It also checks that failed reads throw an exception carrying the sizes involved
 * without moving the read position. It then checks how the escaping buffer frames its bytes. Each
 * test builds its bytes with the writer or from a literal array, then reads them back in exactly
 * the same order, because the reader has no markers and only walks forward.
 */
using System.Linq;
using System.Text;
using MelbeMex.Sys.IO;
using Xunit;

namespace MelbeMex.Sys.Tests
{
    public class ByteStreamTests
    {
        [Fact]
        public void ValuesWrittenReadBackInBothByteOrdersAndReadingPastTheEndThrows()
        {
            ByteStreamWriter writer = new ByteStreamWriter(1);
            writer.WriteByte(0xA5);
            writer.Write2ByteInteger(0x0102);
            writer.Write2ByteIntegerMsbtoLsb(0x0102);
            writer.Write4ByteInteger(0x03040506);
            writer.Write4ByteIntegerMsbToLsb(0x03040506);
            writer.Write4ByteInteger(-123456789);
            writer.Write4ByteIntegerMsbToLsb(-2);
            writer.Write4ByteUnsignedInteger(0xFEDCBA98);
            writer.Write4ByteUnsignedIntegerMsbtoLsb(0x89ABCDEF);
            writer.WriteASCIIStringDelimited("Flinders St", -1, 0);
            byte[] bytes = writer.ToByteArray();
            // Only the first 13 bytes are checked literally. 0x0102 is written as 2,1 and then,
            // most significant byte first, as 1,2. 0x03040506 gives 6,5,4,3 and then 3,4,5,6. The
            // negative, unsigned and string values after them are checked only by the round trip
            // below.
            Assert.Equal(new byte[] { 0xA5, 2, 1, 1, 2, 6, 5, 4, 3, 3, 4, 5, 6 }, bytes.Take(13));

            ByteStreamReader reader = new ByteStreamReader(bytes);
            Assert.Equal(0xA5, reader.ReadByte());
            Assert.Equal(0x0102, reader.Read2ByteInteger());
            Assert.Equal(0x0102, reader.Read2ByteIntegerMsbToLsb());
            Assert.Equal(0x03040506, reader.Read4ByteInteger());
            Assert.Equal(0x03040506, reader.Read4ByteIntegerMsbToLsb());
            Assert.Equal(-123456789, reader.Read4ByteInteger());
            Assert.Equal(-2, reader.Read4ByteIntegerMsbToLsb());
            Assert.Equal(0xFEDCBA98u, reader.Read4ByteUnsignedInteger());
            Assert.Equal(0x89ABCDEFu, reader.Read4ByteUnsignedIntegerMsbToLsb());
            // The writer puts the 0 delimiter after the text, and this read consumes it, which is
            // why EndOfBuffer is true on the next line.
            Assert.Equal("Flinders St", reader.ReadASCIIStringDelimited(-1, 0));
            Assert.True(reader.EndOfBuffer);
            Assert.Throws<ByteStreamReaderException>(() => reader.ReadByte());
        }

        [Fact]
        public void FloatsAndUIntsDecodeFromKnownBytes()
        {
            // These are IEEE 754 single-precision bytes for 1.5 (0x3FC00000), stored low byte
            // first and then high byte first. The last four bytes, 4,3,2,1, read low byte first as
            // 0x01020304.
            ByteStreamReader reader = new ByteStreamReader(new byte[] { 0, 0, 0xC0, 0x3F, 0x3F, 0xC0, 0, 0, 4, 3, 2, 1 });
            Assert.Equal(1.5f, reader.Read4ByteFloat());
            Assert.Equal(1.5f, reader.Read4ByteFloatMsbToLsb());
            Assert.Equal(0x01020304u, reader.Read4ByteUInteger());
        }

        [Fact]
        public void StringsAreTruncatedPaddedAndSplitAtAnyDelimiter()
        {
            ByteStreamWriter writer = new ByteStreamWriter(1);
            // A fixed length cuts "TOOLONGNAME" to "TOOL". A null string fills its two bytes with
            // the pad byte, and the reader strips the padding back to "". The delimited write
            // keeps 3 characters and adds ';'. The plain write adds no terminator. That gives the
            // lengths 4+2+4+5 checked below, plus the 3000 repeated bytes, which the writer must
            // hold however small it starts.
            writer.WriteASCIIStringFixedLength("TOOLONGNAME", 4, 0);
            writer.WriteASCIIStringFixedLength(null, 2, (byte)'*');
            writer.WriteASCIIStringDelimited("ABCDEFG", 3, (byte)';');
            writer.WriteASCIIString("x,y|z", -1);
            writer.WriteRepeatingByte(0xFF, 3000);
            byte[] bytes = writer.ToByteArray();
            Assert.Equal(4 + 2 + 4 + 5 + 3000, bytes.Length);

            ByteStreamReader reader = new ByteStreamReader(bytes);
            byte[] separators = { (byte)'|', (byte)',' };
            Assert.Equal("TOOL", reader.ReadASCIIStringFixedLength(4, 0));
            Assert.Equal("", reader.ReadASCIIStringFixedLength(2, (byte)'*'));
            // A maxLength of 10 is more than the text, so the read stops at ';' and consumes it.
            Assert.Equal("ABC", reader.ReadASCIIStringDelimited(10, (byte)';'));
            // Cut short at maxLength, the next byte is no delimiter and is left to be read.
            ByteStreamReader cut = new ByteStreamReader(Encoding.ASCII.GetBytes("ABCDEFG;"));
            Assert.Equal("ABC", cut.ReadASCIIStringDelimited(3, (byte)';'));
            Assert.Equal((byte)'D', cut.PeekByte());
            cut = new ByteStreamReader(Encoding.ASCII.GetBytes("ABCDEFG|"));
            Assert.Equal("AB", cut.ReadASCIIStringDelimited(2, separators));
            Assert.Equal((byte)'C', cut.PeekByte());
            // With a set of delimiters, any member ends the string. Here ',' ends "x" and is
            // consumed.
            Assert.Equal("x", reader.ReadASCIIStringDelimited(-1, separators));
            // Passing false leaves the '|' unread: PeekByte still sees it, while PeekLastByte
            // returns 'y', the last byte consumed.
            Assert.Equal("y", reader.ReadASCIIStringDelimited(-1, separators, false));
            Assert.Equal((byte)'|', reader.PeekByte());
            Assert.Equal((byte)'y', reader.PeekLastByte());
            // Skipping '|' and 'z' leaves exactly the 3000 repeated bytes.
            reader.MoveBytes(2);
            Assert.Equal(3000, reader.RemainingLength);
        }

        [Fact]
        public void FailedReadsThrowWithTheSizesAndKeepTheReadPosition()
        {
            ByteStreamReader reader = new ByteStreamReader(new byte[] { 1, 2, 3, (byte)'a', (byte)'b' });
            reader.MoveBytes(2);

            // At position 2 of a 5-byte buffer only 3 bytes remain, so a 4-byte read fails. The
            // exception reports the whole buffer length (5), the size asked for (4) and the
            // unchanged read position (2).
            ByteStreamReaderException e = Assert.Throws<ByteStreamReaderException>(() => reader.Read4ByteInteger());
            Assert.Equal(new[] { 5, 4, 2 }, new[] { e.AvailableSize, e.RequiredSize, e.NextRead });
            Assert.Equal(3, reader.ReadByte());
            // No ';' exists before the end, so this throws, and it leaves the position on 'a' for
            // the fixed-length read that follows.
            Assert.Throws<ByteStreamReaderException>(() => reader.ReadASCIIStringDelimited(-1, (byte)';'));
            Assert.Equal("ab", reader.ReadASCIIStringFixedLength(2, 0));
            Assert.Throws<ByteStreamReaderException>(() => reader.MoveBytes(1));
            // PeekLastByte needs at least one byte already read, so it fails on a fresh reader.
            Assert.Throws<ByteStreamReaderException>(() => new ByteStreamReader(new byte[1]).PeekLastByte());
        }

        [Fact]
        public void FrameAndEscapeBytesAreEscapedBetweenFrameBytes()
        {
            EscapingBuffer buffer = new EscapingBuffer(1);
            buffer.Add(0x01);
            buffer.Add(new byte[] { 0x7E, 0x1B, 0x5E });
            // The payload sits between two 0x7E bytes. 0x7E and 0x1B are each sent as 0x1B
            // followed by the byte XOR 0x20, so 0x7E becomes 0x1B,0x5E and 0x1B becomes 0x1B,0x3B.
            // 0x5E passes through unchanged.
            Assert.Equal(new byte[] { 0x7E, 0x01, 0x1B, 0x5E, 0x1B, 0x3B, 0x5E, 0x7E }, buffer.TrimmedBuffer);

            // After Reset only the new byte appears between the frame bytes; nothing added earlier
            // carries over.
            buffer.Reset();
            buffer.Add(0x02);
            Assert.Equal(new byte[] { 0x7E, 0x02, 0x7E }, buffer.TrimmedBuffer);

            EscapingBuffer slip = new EscapingBuffer(4, 0xC0, 0xDB, 0x20);
            slip.Add(new byte[] { 0xC0, 0x7E, 0xDB });
            // Here the frame is 0xC0, the escape byte is 0xDB and the offset is 0x20. 0xC0 becomes
            // 0xDB,0xE0 and 0xDB becomes 0xDB,0xFB, while 0x7E is plain data here.
            Assert.Equal(new byte[] { 0xC0, 0xDB, 0xE0, 0x7E, 0xDB, 0xFB, 0xC0 }, slip.TrimmedBuffer);
        }
    }
}
