using System.Collections.Generic;

namespace MelbeMex.Sys.IO
{
    /// <summary>
    /// Splits a byte stream that arrives in pieces into lines ending with a delimiter. A partial
    /// line is kept until the data that completes it arrives.
    /// </summary>
    public class DataLineParser
    {
        private byte[] _delimiter;
        private List<byte> _pending = new List<byte>();

        public DataLineParser(byte[] delimiter)
        {
            _delimiter = delimiter;
        }

        /// <summary>
        /// Adds the data and returns each line it completes, without the delimiter.
        /// </summary>
        public List<byte[]> Parse(byte[] data)
        {
            List<byte[]> lines = new List<byte[]>();
            foreach (byte b in data)
            {
                _pending.Add(b);
                if (EndsWithDelimiter())
                {
                    lines.Add(_pending.GetRange(0, _pending.Count - _delimiter.Length).ToArray());
                    _pending.Clear();
                }
            }
            return lines;
        }

        private bool EndsWithDelimiter()
        {
            int start = _pending.Count - _delimiter.Length;
            if (start < 0)
            {
                return false;
            }
            for (int i = 0; i < _delimiter.Length; i++)
            {
                if (_pending[start + i] != _delimiter[i])
                {
                    return false;
                }
            }
            return true;
        }
    }
}
