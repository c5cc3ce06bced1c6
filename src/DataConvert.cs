/*
 * Converts between database column values and typed fields, using a caller-chosen default as the
 * marker for NULL. Each To method returns the default when the value is DBNull.Value and otherwise
 * converts it; each From method maps a field equal to the default back to DBNull.Value. Using the
 * same default in both directions makes NULL round-trip to the default and back.
 */
using System;

namespace MelbeMex.Sys
{
  public class DataConvert
  {
    /// <summary>
    /// Only DBNull.Value counts as missing; other values go through Convert.ToInt64, which throws
    /// on unparsable or out-of-range input.
    /// </summary>
    public static long ToLong(object returnedValue, long defaultValue)
    {
      if (returnedValue == DBNull.Value)
      {
        return defaultValue;
      }
      return Convert.ToInt64(returnedValue);
    }

    public static object FromLong(long fieldValue, long defaultValue)
    {
      if (fieldValue == defaultValue)
      {
        return DBNull.Value;
      }
      return fieldValue;
    }

    public static ulong ToULong(object returnedValue, ulong defaultValue)
    {
      if (returnedValue == DBNull.Value)
      {
        return defaultValue;
      }
      return Convert.ToUInt64(returnedValue);
    }

    /// <summary>
    /// The value is stored as a signed long, so anything above long.MaxValue makes Convert.ToInt64
    /// throw OverflowException.
    /// </summary>
    public static object FromULong(ulong fieldValue, ulong defaultValue)
    {
      if (fieldValue == defaultValue)
      {
        return DBNull.Value;
      }
      return Convert.ToInt64(fieldValue);
    }


    public static uint ToUInt(object returnedValue, uint defaultValue)
    {
      if (returnedValue == DBNull.Value)
      {
        return defaultValue;
      }
      return Convert.ToUInt32(returnedValue);
    }

    public static int ToInt(object returnedValue, int defaultValue)
    {
      if (returnedValue == DBNull.Value)
      {
        return defaultValue;
      }
      return Convert.ToInt32(returnedValue);
    }

    public static object FromInt(int fieldValue, int defaultValue)
    {
      if (fieldValue == defaultValue)
      {
        return DBNull.Value;
      }
      return fieldValue;
    }

    public static short ToShort(object returnedValue, short defaultValue)
    {
      if (returnedValue == DBNull.Value)
      {
        return defaultValue;
      }
      return Convert.ToInt16(returnedValue);
    }

    /// <summary>
    /// Overload for short fields, picked by argument type.
    /// </summary>
    public static object FromInt(short fieldValue, short defaultValue)
    {
      if (fieldValue == defaultValue)
      {
        return DBNull.Value;
      }
      return fieldValue;
    }

    public static ushort ToUShort(object returnedValue, ushort defaultValue)
    {
      if (returnedValue == DBNull.Value)
      {
        return defaultValue;
      }
      return Convert.ToUInt16(returnedValue);
    }

    public static object FromUShort(ushort fieldValue, ushort defaultValue)
    {
      if (fieldValue == defaultValue)
      {
        return DBNull.Value;
      }
      return fieldValue;
    }

    public static double ToDouble(object returnedValue, double defaultValue)
    {
      if (returnedValue == DBNull.Value)
      {
        return defaultValue;
      }
      return Convert.ToDouble(returnedValue);
    }

    /// <summary>
    /// Equality is exact, so a NaN default never matches and a NaN field is passed through.
    /// </summary>
    public static object FromDouble(double fieldValue, double defaultValue)
    {
      if (fieldValue == defaultValue)
      {
        return DBNull.Value;
      }
      return fieldValue;
    }


    /// <summary>
    /// The byte is returned widened to double, as is the default.
    /// </summary>
    public static double ToByte(object returnedValue, byte defaultValue)
    {
      if (returnedValue == DBNull.Value)
      {
        return defaultValue;
      }
      return Convert.ToByte(returnedValue);
    }

    public static object FromByte(byte fieldValue, byte defaultValue)
    {
      if (fieldValue == defaultValue)
      {
        return DBNull.Value;
      }
      return fieldValue;
    }


    public static byte[] ToByteArray(object returnedValue, byte[] defaultValue)
    {
      if (returnedValue == DBNull.Value)
      {
        return defaultValue;
      }
      return (byte[])returnedValue;
    }

    /// <summary>
    /// Here == compares references, so only the very same array object becomes DBNull; a copy with
    /// equal contents is returned.
    /// </summary>
    public static object FromByteArray(byte[] fieldValue, object defaultValue)
    {
      if (fieldValue == defaultValue)
      {
        return DBNull.Value;
      }
      return fieldValue;
    }

    public static decimal ToDecimal(object returnedValue, decimal defaultValue)
    {
      if (returnedValue == DBNull.Value)
      {
        return defaultValue;
      }
      return Convert.ToDecimal(returnedValue);
    }

    public static object FromDecimal(decimal fieldValue, decimal defaultValue)
    {
      if (fieldValue == defaultValue)
      {
        return DBNull.Value;
      }
      return fieldValue;
    }



    public static DateTime ToDateTime(object returnedValue, DateTime defaultValue)
    {
      if (returnedValue == DBNull.Value)
      {
        return defaultValue;
      }
      return Convert.ToDateTime(returnedValue);
    }

    /// <summary>
    /// DateTime equality compares ticks and ignores Kind.
    /// </summary>
    public static object FromDateTime(DateTime fieldValue, DateTime defaultValue)
    {
      if (fieldValue == defaultValue)
      {
        return DBNull.Value;
      }
      return fieldValue;
    }

    /// <summary>
    /// A non-DBNull value that is not a string throws InvalidCastException; null passes through as
    /// null.
    /// </summary>
    public static string ToString(object returnedValue, string defaultValue)
    {
      if (returnedValue == DBNull.Value)
      {
        return defaultValue;
      }
      return (string)returnedValue;
    }

    /// <summary>
    /// String == compares contents, so any equal string becomes DBNull, not just the same instance.
    /// </summary>
    public static object FromString(string fieldValue, string defaultValue)
    {
      if (fieldValue == defaultValue)
      {
        return DBNull.Value;
      }
      return fieldValue;
    }

    public static bool ToBool(object returnedValue, bool defaultValue)
    {
      if (returnedValue == DBNull.Value)
      {
        return defaultValue;
      }
      return Convert.ToBoolean(returnedValue);
    }


    public DataConvert()
    {
    }
  }
}
