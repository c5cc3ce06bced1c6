using System;

namespace MelbeMex.Sys.IO
{
    /// <summary>
    /// Used when creating byte streams. This class dynamically
    /// resizes a buffer to cater for changing buffer sizes.
    /// </summary>
    public class ByteStreamWriter
    {
        /// <summary>
        /// Growth step for EnsureSize. An empty 1024-byte buffer that must hold 2500 bytes grows to
        /// 3072.
        /// </summary>
        public const int BUFFER_INCREMENT = 1024;
        private byte[] _buffer;
        /// <summary>
        /// Count of bytes written so far and also the index of the next free slot. ToByteArray
        /// copies exactly this many bytes.
        /// </summary>
        private int _nextWrite;

        /// <summary>
        /// Create a new instance of the <see cref="ByteStreamWriter"/> class.
        /// </summary>
        public ByteStreamWriter() : this(BUFFER_INCREMENT)
        {
        }
        /// <summary>
        /// Create a new instance of the <see cref="ByteStreamWriter"/> class
        /// that expands by a set amount ever time a resize operation occurs.
        /// </summary>
        /// <param name="initialSize">The initial number of bytes
        /// the byte stream is initialized with.</param>
        public ByteStreamWriter(int initialSize)
        {
            // A size of zero is allowed, and the first write then grows the buffer to 1024. A
            // negative size throws here.
            _buffer = new byte[initialSize];
            _nextWrite = 0;
        }
        /// <summary>
        /// Write a byte to the byte stream.
        /// </summary>
        /// <param name="value"></param>
        public void WriteByte(byte value)
        {
            EnsureSize(_nextWrite + 1);
            _buffer[_nextWrite++] = value;
        }
        /// <summary>
        /// Write a single character to the stream.
        /// </summary>
        /// <param name="value"></param>
        public void WriteChar(char value)
        {
            EnsureSize(_nextWrite + 1);
            _buffer[_nextWrite++] = (byte) value;
        }
        /// <summary>
        /// Write a byte array to the byte stream.
        /// </summary>
        /// <param name="value">The bytes to write to the stream.</param>
        public void WriteByteArray(byte[] value)
        {
            // A null array throws before anything is written or the position moves.
            EnsureSize(_nextWrite + value.Length);
            Array.Copy(value, 0, _buffer, _nextWrite, value.Length);
            _nextWrite += value.Length;
        }
        /// <summary>
        /// Writes a <paramref name="length"/> bytes to the stream.
        /// </summary>
        /// <param name="value">The byte value to repeatedly 
        /// write to the stream.</param>
        /// <param name="length">The length of bytes to write.</param>
        public void WriteRepeatingByte(byte value, int length)
        {
            EnsureSize(_nextWrite + length);

            // The bound is computed before _nextWrite advances, so exactly length bytes are
            // filled.
            for (int i = _nextWrite; i < _nextWrite + length; i++)
            {
                _buffer[i] = value;
            }

            _nextWrite += length;
        }
        /// <summary>
        /// write a 4 byte signed integer to the data stream.
        /// </summary>
        /// <param name="value">The value to write.</param>
        public void Write4ByteInteger(Int32 value)
        {
            EnsureSize(_nextWrite + 4);
            // BitConverter uses host byte order. On a little-endian host, 0x01020304 is written as
            // 04 03 02 01.
            byte[] bytes = BitConverter.GetBytes(value);
            _buffer[_nextWrite++] = bytes.Length>0?bytes[0]:(byte) 0;
            _buffer[_nextWrite++] = bytes.Length > 1 ? bytes[1] : (byte)0;
            _buffer[_nextWrite++] = bytes.Length > 2 ? bytes[2] : (byte)0;
            _buffer[_nextWrite++] = bytes.Length > 3 ? bytes[3] : (byte)0;
        }
        /// <summary>
        /// Write a 4 byte unsigned integer to the byte stream.
        /// </summary>
        /// <param name="value">The value to write.</param>
        public void Write4ByteUnsignedInteger(UInt32 value)
        {
            EnsureSize(_nextWrite + 4);
            byte[] bytes = BitConverter.GetBytes(value);
            _buffer[_nextWrite++] = bytes.Length > 0 ? bytes[0] : (byte)0;
            _buffer[_nextWrite++] = bytes.Length > 1 ? bytes[1] : (byte)0;
            _buffer[_nextWrite++] = bytes.Length > 2 ? bytes[2] : (byte)0;
            _buffer[_nextWrite++] = bytes.Length > 3 ? bytes[3] : (byte)0;
        }
        /// <summary>
        /// write a 2 byte signed integer to the data stream.
        /// </summary>
        /// <param name="value">The value to write.</param>
        public void Write2ByteInteger(Int32 value)
        {
            // Only the two low-order bytes of the Int32 are kept on a little-endian host. 70000
            // (0x11170) is written as 0x70 0x11, and the 0x1 above them is lost.
            EnsureSize(_nextWrite + 2);
            byte[] bytes = BitConverter.GetBytes(value);
            _buffer[_nextWrite++] = bytes.Length > 0 ? bytes[0] : (byte)0;
            _buffer[_nextWrite++] = bytes.Length > 1 ? bytes[1] : (byte)0;
        }
        /// <summary>
        /// Write a 4 byte signed integer to the stream but with the
        /// most significant byte first.
        /// </summary>
        /// <param name="value">The value to write.</param>
        public void Write4ByteIntegerMsbToLsb(int value)
        {
            EnsureSize(_nextWrite + 4);
            byte[] bytes = BitConverter.GetBytes(value);
            // Reading the host-order bytes backwards gives most significant first only on a
            // little-endian host. There, 0x01020304 is written as 01 02 03 04.
            _buffer[_nextWrite++] = bytes.Length > 3 ? bytes[3] : (byte)0;
            _buffer[_nextWrite++] = bytes.Length > 2 ? bytes[2] : (byte)0;
            _buffer[_nextWrite++] = bytes.Length > 1 ? bytes[1] : (byte)0;
            _buffer[_nextWrite++] = bytes.Length > 0 ? bytes[0] : (byte)0;
        }
        /// <summary>
        /// Write a 4 byte unsigned integer to the stream but with the
        /// most significant byte first.
        /// </summary>
        /// <param name="value">The value to write.</param>
        public void Write4ByteUnsignedIntegerMsbtoLsb(uint value)
        {
            EnsureSize(_nextWrite + 4);
            byte[] bytes = BitConverter.GetBytes(value);
            _buffer[_nextWrite++] = bytes.Length > 3 ? bytes[3] : (byte)0;
            _buffer[_nextWrite++] = bytes.Length > 2 ? bytes[2] : (byte)0;
            _buffer[_nextWrite++] = bytes.Length > 1 ? bytes[1] : (byte)0;
            _buffer[_nextWrite++] = bytes.Length > 0 ? bytes[0] : (byte)0;
        }

        /// <summary>
        /// Write a 2 byte signed integer to the stream but with the
        /// most significant byte first.
        /// </summary>
        /// <param name="value">The value to write.</param>
        public void Write2ByteIntegerMsbtoLsb(int value)
        {
            EnsureSize(_nextWrite + 2);
            byte[] bytes = BitConverter.GetBytes(value);
            // On a little-endian host, 0x1234 is written as 12 34.
            _buffer[_nextWrite++] = bytes.Length > 1 ? bytes[1] : (byte)0;
            _buffer[_nextWrite++] = bytes.Length > 0 ? bytes[0] : (byte)0;
        }
        /// <summary>
        /// Write an ASCII string to the byte stream.
        /// If the string is larger than length then
        /// it will be truncated.
        /// If the string is smaller than length then
        /// padding will be added to make up the 
        /// length of the string.
        /// </summary>
        /// <param name="value">The value to write</param>
        /// <param name="length">The length of the string being written 
        /// to the byte stream</param>
        /// <param name="padding">The padding to use if the 
        /// <paramref name="value"/> string is smaller than the 
        /// number of <paramref name="length"/> characters.</param>
        public void WriteASCIIStringFixedLength(string value, int length, byte padding)
        {
            // A null string is written as length bytes of padding.
            if (value == null) value = "";
            
            EnsureSize(_nextWrite + length);
            // The ASCII encoding writes one byte per char and replaces non-ASCII characters with
            // '?', so truncation counts characters.
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(value);
            // "ABCDEF" with length 4 writes "ABCD". "AB" with length 4 and padding 0x20 writes
            // "AB" plus two spaces.
            int amountToWrite = bytes.Length < length ? bytes.Length : length;

            int i;
            for (i = 0; i < amountToWrite; i++)
            {
                _buffer[_nextWrite++] = bytes[i];
            }

            if (amountToWrite < length)
            {
                for (i = amountToWrite; i < length; i++)
                {
                    _buffer[_nextWrite++] = padding;
                }
            }
        }

        /// <summary>
        /// Write an ASCII string to the byte stream.
        /// If the string is larger than maxLength then
        /// it will be truncated.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="maxLength"></param>
        /// <param name="delimiter"></param>
        /// <returns></returns>
        public Int32 WriteASCIIStringDelimited(string value, int maxLength, byte delimiter)
        {
            int numberOfBytesWritten = WriteASCIIString(value, maxLength);
            // This write has no size check of its own. It relies on WriteASCIIString reserving one
            // byte beyond the string.
            _buffer[_nextWrite++] = delimiter;
            // The returned count is the string bytes plus the delimiter.
            return numberOfBytesWritten + 1;
        }

        /// <summary>
        /// Write an ASCII string to the byte stream.
        /// If the string is larger than maxLength then
        /// it will be truncated.
        /// </summary>
        /// <param name="value">The value to write</param>
        /// <param name="maxLength">The maximum number of characters to write </param>
        public Int32 WriteASCIIString(string value, int maxLength)
        {
            if (value == null) value = "";
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(value);
            
            int length;
            // A maxLength of -1 writes the whole string.
            if( maxLength == -1 )
            {
                length = bytes.Length;
            }
            else
            {
                length = bytes.Length < maxLength ? bytes.Length : maxLength;
            }

            // The +1 reserves the slot that WriteASCIIStringDelimited fills. That byte is not
            // counted in _nextWrite here.
            EnsureSize(_nextWrite + length + 1);
            for (int i = 0; i < length; i++)
            {
                _buffer[_nextWrite++] = bytes[i];
            }

            return length;
        }
        /// <summary>
        /// Gets the byte array, for the bytes that have been written
        /// to the stream.
        /// </summary>
        /// <returns>A byte array containing the contents of the stream.</returns>
        public byte[] ToByteArray()
        { 
            // Returns a copy trimmed to the written length, so later writes never change the
            // returned array.
            byte[] buff = new byte[_nextWrite];

            Array.Copy(_buffer, 0, buff, 0, _nextWrite);
            return buff;
        }
        /// <summary>
        /// Capacity grows in whole BUFFER_INCREMENT steps and never shrinks, and written bytes keep
        /// their positions. A capacity of 1024 with 1025 required becomes 2048.
        /// </summary>
        private void EnsureSize(int requiredSize)
        {
            int newCapacity = _buffer.Length;
            
            while (requiredSize > newCapacity)
            {
                newCapacity += BUFFER_INCREMENT;
            }

            if (newCapacity != _buffer.Length)
            {
                byte[] newBuff = new byte[newCapacity];
                Array.Copy(_buffer, 0, newBuff, 0, _buffer.Length);
                _buffer = newBuff;
            }
        }
    }
}
