/*
 * Reads numbers and ASCII strings from a byte array through a forward-moving cursor, with
 * little-endian and MsbToLsb (big-endian) variants. Every read calls EnsureSize before moving the
 * cursor, so a read past the end throws ByteStreamReaderException, carrying buffer length,
 * requested size and position, and leaves the cursor unchanged.
 */
using System;
using System.Text;

namespace MelbeMex.Sys.IO
{
  /// <summary>
  /// Its properties report the buffer length, bytes requested and cursor position at the failure.
  /// </summary>
  public class ByteStreamReaderException : ApplicationException
  {
    private int _availableSize;
    private int _requiredSize;
    private int _nextRead;

    public ByteStreamReaderException( string message, int availableSize, int requiredSize, int nextRead) : base( message)
    {
      _availableSize = availableSize;
      _requiredSize = requiredSize;
      _nextRead = nextRead;
    }

    public int AvailableSize
    {
      get
      {
        return _availableSize;
      }
    }

    public int RequiredSize
    {
      get
      {
        return _requiredSize;
      }
    }

    public int NextRead
    {
      get
      {
        return _nextRead;
      }
    }

  }

  public class ByteStreamReader
  {
    byte[] _buffer;
    /// <summary>
    /// Index of the next unread byte; it equals the buffer length once everything is read.
    /// </summary>
    int _nextRead;

    public ByteStreamReader( byte[] buffer)
    {
      _buffer = buffer;
      _nextRead = 0;
    }

    public bool EndOfBuffer
    {
      get
      {
        return _nextRead >= _buffer.Length;
      }
    }

    public byte ReadByte()
    {
      EnsureSize( 1);      
      return _buffer[_nextRead++];
    }

    public int RemainingLength
    {
      get
      {
        return _buffer.Length - _nextRead;
      }      
    }

    public void MoveBytes( int length)
    {
      EnsureSize( length);      
      _nextRead+=length;
    }

    public byte PeekByte()
    {
      EnsureSize( 1);      
      return _buffer[_nextRead];
    }

    public byte PeekLastByte()
    {
      // A cursor at 0 has no prior byte and throws, reporting NextRead as -1.
      EnsureSize( 0);
      if( _nextRead == 0)              
      {
        throw new ByteStreamReaderException( "CAnont read prior to Start of List", _buffer.Length, 1, _nextRead - 1);
      }
      return _buffer[_nextRead-1];
    }

    public byte[] ReadBytes( int length)
    {
      EnsureSize( length);
      byte[] result = new byte[length];
      Array.Copy( _buffer, _nextRead, result, 0, length);
      _nextRead += length;   
      return result;
    }

    /// <summary>
    /// Least significant byte first: bytes 01 02 03 04 give 0x04030201.
    /// </summary>
    public int Read4ByteInteger()
    {
      EnsureSize( 4);      
      int result = 0;
      result = _buffer[_nextRead+3];
      result <<= 8;   
      result += _buffer[_nextRead+2];
      result <<= 8;   
      result += _buffer[_nextRead+1];
      result <<= 8;   
      result += _buffer[_nextRead+0];
      _nextRead += 4;
      return result;
    }

    public uint Read4ByteUInteger()
    {
      EnsureSize( 4);      
      uint result = 0;
      result = _buffer[_nextRead+3];
      result <<= 8;   
      result += _buffer[_nextRead+2];
      result <<= 8;   
      result += _buffer[_nextRead+1];
      result <<= 8;   
      result += _buffer[_nextRead+0];
      _nextRead += 4;
      return result;
    }

    /// <summary>
    /// Same little-endian decoding as Read4ByteUInteger.
    /// </summary>
    public uint Read4ByteUnsignedInteger()
    {
      EnsureSize( 4);      
      uint result = 0;
      result = _buffer[_nextRead+3];
      result <<= 8;   
      result += _buffer[_nextRead+2];
      result <<= 8;   
      result += _buffer[_nextRead+1];
      result <<= 8;   
      result += _buffer[_nextRead+0];
      _nextRead += 4;
      return result;
    }

    /// <summary>
    /// The result is always 0 to 65535, with no sign extension.
    /// </summary>
    public int Read2ByteInteger()
    {
      EnsureSize( 2);
      int result = 0;
      result = _buffer[_nextRead+1];
      result <<= 8;   
      result += _buffer[_nextRead+0];
      _nextRead += 2;

      return result;
    }

    /// <summary>
    /// Most significant byte first: bytes 01 02 03 04 give 0x01020304.
    /// </summary>
    public int Read4ByteIntegerMsbToLsb()
    {
      EnsureSize( 4);
      int result = 0;
      result = _buffer[_nextRead+0];
      result <<= 8;   
      result += _buffer[_nextRead+1];
      result <<= 8;   
      result += _buffer[_nextRead+2];
      result <<= 8;   
      result += _buffer[_nextRead+3];
      _nextRead += 4;
      return result;
    }

    public uint Read4ByteUnsignedIntegerMsbToLsb()
    {
      EnsureSize( 4);
      uint result = 0;
      result = _buffer[_nextRead+0];
      result <<= 8;   
      result += _buffer[_nextRead+1];
      result <<= 8;   
      result += _buffer[_nextRead+2];
      result <<= 8;   
      result += _buffer[_nextRead+3];
      _nextRead += 4;
      return result;
    }

    public int Read2ByteIntegerMsbToLsb()
    {
      EnsureSize( 2);
      int result = 0;
      result = _buffer[_nextRead+0];
      result <<= 8;   
      result += _buffer[_nextRead+1];
      _nextRead += 2;
      return result;
    }

    /// <summary>
    /// Text stops at the first padding byte but the cursor moves the full length; "AB" plus two
    /// padding bytes with length 4 returns "AB" and advances 4.
    /// </summary>
    public string ReadASCIIStringFixedLength( int length, byte padding)
    {
      EnsureSize( length);
      int i;
      for( i = 0; i < length;i++ )
      {
        if( _buffer[_nextRead+i] == padding )
          break;
      }
      string result = Encoding.ASCII.GetString( _buffer, _nextRead, i); 
      _nextRead += length;
      return result;
    }

    public string ReadASCIIStringDelimited( int maxLength, byte delimiter)
    {
      return ReadASCIIStringDelimited(  maxLength,  delimiter,  true);
    }

    /// <summary>
    /// Scans until the delimiter or maxLength bytes, a negative maxLength meaning no limit;
    /// EnsureSize(i + 1) runs first, so the byte at the stop position must exist. With
    /// readDelimiter the delimiter is consumed but not returned: "AB,C" with ',' returns "AB" and
    /// advances 3.
    /// </summary>
    public string ReadASCIIStringDelimited( int maxLength, byte delimiter, bool readDelimiter)
    {
      int i = 0;
      while( true)
      {
        EnsureSize( i+ 1);
        if( maxLength >= 0 && i >= maxLength || _buffer[_nextRead+i] == delimiter )
          break;
        i++;
      }
      string result = Encoding.ASCII.GetString( _buffer, _nextRead, i); 
      if( readDelimiter && _buffer[_nextRead+i] == delimiter)
      {
        _nextRead += (i+1);
      }
      else
      {
        _nextRead += i;
      }
      return result;
    }

    public string ReadASCIIStringDelimited( int maxLength, byte[] delimiters)
    {
      return ReadASCIIStringDelimited( maxLength, delimiters, true);
    }

    /// <summary>
    /// Same rules as the single-delimiter version, stopping at any byte listed in delimiters.
    /// </summary>
    public string ReadASCIIStringDelimited( int maxLength, byte[] delimiters, bool readDelimiter)
    {
      int i = 0;
      while( true)
      {
        EnsureSize( i+ 1);
        if( maxLength >= 0 && i >= maxLength )
          break;

        bool found = false;

        for( int j = 0; j < delimiters.Length;j++)
        {
          if( _buffer[_nextRead+i] == delimiters[j] )
          {
            found = true;
            break;
          }
        }
        if( found)
        {
          break;
        }
        i++;
      }
      string result = Encoding.ASCII.GetString( _buffer, _nextRead, i); 
      if( readDelimiter && Array.IndexOf( delimiters, _buffer[_nextRead+i]) >= 0)
      {
        _nextRead += (i+1);
      }
      else
      {
        _nextRead += i;
      }
      return result;
    }

    /// <summary>
    /// BitConverter uses the machine's byte order, so this reads little-endian data on a
    /// little-endian machine.
    /// </summary>
    public float Read4ByteFloat()
    {
      byte[] data = ReadBytes(4);
      return BitConverter.ToSingle( data,0);
    }

    /// <summary>
    /// Reversing the bytes turns big-endian data into the order a little-endian machine expects.
    /// </summary>
    public float Read4ByteFloatMsbToLsb()
    {
      byte[] data = ReadBytes(4);
      byte temp = data[0];
      data[0]=data[3];
      data[3]=temp;
      temp = data[1];
      data[1]=data[2];
      data[2]=temp;
      return BitConverter.ToSingle( data,0);
    }

    /// <summary>
    /// A 10-byte buffer with cursor 8 rejects requiredSize 4, since 12 &gt; 10.
    /// </summary>
    private void EnsureSize( int requiredSize)
    {
      if( _nextRead + requiredSize > _buffer.Length)
      {
        throw new ByteStreamReaderException( "Attempt to read past end of buffer", _buffer.Length, requiredSize, _nextRead);
      }
    }
  }
}
