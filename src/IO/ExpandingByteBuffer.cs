using System;

namespace MelbeMex.Sys.IO
{
    /// <summary>
    /// A byte buffer that grows as bytes are added.
    /// </summary>
    public class ExpandingByteBuffer
    {
        private byte[] _buffer;
        private int _length;

        public ExpandingByteBuffer(int initialSize)
        {
            _buffer = new byte[initialSize];
        }

        /// <summary>
        /// Empties the buffer; its capacity is kept.
        /// </summary>
        public virtual void Reset()
        {
            _length = 0;
        }

        public virtual void Add(byte b)
        {
            EnsureSize(_length + 1);
            _buffer[_length++] = b;
        }

        public virtual void Add(byte[] bytes)
        {
            EnsureSize(_length + bytes.Length);
            Array.Copy(bytes, 0, _buffer, _length, bytes.Length);
            _length += bytes.Length;
        }

        /// <summary>
        /// A copy of the bytes added so far.
        /// </summary>
        public virtual byte[] TrimmedBuffer
        {
            get
            {
                byte[] result = new byte[_length];
                Array.Copy(_buffer, 0, result, 0, _length);
                return result;
            }
        }

        private void EnsureSize(int requiredSize)
        {
            if (requiredSize > _buffer.Length)
            {
                byte[] newBuffer = new byte[System.Math.Max(requiredSize, _buffer.Length * 2)];
                Array.Copy(_buffer, 0, newBuffer, 0, _length);
                _buffer = newBuffer;
            }
        }
    }
}
