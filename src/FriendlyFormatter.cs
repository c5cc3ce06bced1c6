/*
 * Formats values for display by acting as its own IFormatProvider and ICustomFormatter, so
 * string.Format(new FriendlyFormatter(), "{0:distance}", x) routes the format name into Format.
 * Named formats cover distance, durations and on/off; any other format is first mapped through a
 * static table of replacements and then passed to the value's own ToString. Any exception while
 * formatting yields an empty string.
 */
using System;
using System.Collections;

namespace MelbeMex.Sys
{
  using System;
  using System.Collections;
  
	/// <summary>
	/// Used mainly for speed and status bar fomatting. Particularly 
	/// distance and time.
	/// </summary>
	public class FriendlyFormatter  : System.IFormatProvider, System.ICustomFormatter
	{
    /// <summary>
    /// Shared by all instances; AddFormatReplacer overwrites an existing key.
    /// </summary>
    private static Hashtable _formatReplacers = new Hashtable();

    /// <summary>
    /// a means of short cutting common formats used in messages.
    /// </summary>
    public static void AddFormatReplacer( string key, string replace)
    {
      _formatReplacers[key] = replace;
    }

    #region IFormatProvider Members
    // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/cpguide/html/cpconformatting.asp

    public object GetFormat(Type formatType)
    {
      if( formatType == typeof (ICustomFormatter))
      {
        return this;
      }
      else
      {
        return null;
      }
    }
    
    /// <summary>
    /// Zero yields an empty string, so "seconds_duration" of 3600 gives "1 Hour" followed by two
    /// spaces.
    /// </summary>
    private string pluralise(int count, string text)
    {
      switch( count)
      {
        case 0:
          return string.Empty;
        case 1:
          return "1 " + text;
        default:
          return count.ToString() + " " +text + "s";
      }

    }
    #endregion

    #region ICustomFormatter Members

    public string Format(string format, object arg, IFormatProvider formatProvider)
    {
      string	rc;                          
      try
      {

        
        switch( format)
        {
          case "distance":
            {
              Int64 l=Convert.ToInt64(arg);				
              // Below 100 whole metres are shown, otherwise kilometres with one decimal, e.g. 1500
              // gives "1.5 Kms".
              rc = (l<100)?string.Format( "{0} Metres", l):string.Format("{0:0.0} Kms",  ((Decimal)l)/1000);				
            }
            break;


          case "seconds_duration_short":
            TimeSpan ts=TimeSpan.MinValue;		
            if( arg is TimeSpan)
            {
              ts=(TimeSpan)arg;		
            }
            else
            {
              Int64 l=Convert.ToInt64(arg);				
              // Numbers are whole seconds; 90061 gives "1 days 01:01:01" and 3661 gives
              // "01:01:01".
              ts = new TimeSpan(  l * TimeSpan.TicksPerSecond);              
            }
            {
              rc = (int)ts.TotalDays>0?string.Format("{0:0} days {1:00}:{2:00}:{3:00}",(int)ts.TotalDays,ts.Hours,ts.Minutes,ts.Seconds):string.Format("{1:00}:{2:00}:{3:00}",(int)ts.TotalDays,ts.Hours,ts.Minutes,ts.Seconds);				
            }              
            break;

          case "seconds_duration":
            TimeSpan ts2=TimeSpan.MinValue;		
            if( arg is TimeSpan)
            {
              ts2=(TimeSpan)arg;		
            }
            else
            {
              Int64 l=Convert.ToInt64(arg);				
              ts2 = new TimeSpan(  l * TimeSpan.TicksPerSecond);              
            }
            {
              // Hours come from TotalHours, so days roll in: 90061 seconds gives "25 Hours 1
              // Minute 1 Second".
              rc = string.Format("{0} {1} {2}", pluralise((int)ts2.TotalHours, "Hour") , pluralise(ts2.Minutes,"Minute") , pluralise(ts2.Seconds, "Second"));			
            }
            break;


          case "minutes_duration":
            TimeSpan ts3=TimeSpan.MinValue;		
            if( arg is TimeSpan)
            {
              ts3=(TimeSpan)arg;		
            }
            else
            {
              Int64 l=Convert.ToInt64(arg);				
              // Numeric arguments here count minutes, not seconds.
              ts3 = new TimeSpan(  l * TimeSpan.TicksPerMinute);              
            }
            {
              rc = string.Format("{0} {1}", pluralise((int)ts3.TotalHours, "Hour"), pluralise(ts3.Minutes,"Minute") );				
            }
            break;


          case "OnOff":
              Boolean b = Convert.ToBoolean(arg);
              rc = (b)?"On":"Off";
              break;
          default:
            foreach(string replacerKey in _formatReplacers.Keys)
            {
              if( format == replacerKey)
              {
                format = (string)_formatReplacers[ replacerKey];
              }
            }
            if (arg is IFormattable)
            {

              rc = ((IFormattable)arg).ToString(format, formatProvider);
            }
            else
            {
              // A null arg throws here, and the catch turns that into an empty string.
              rc = arg.ToString();
            }
            break;
        }
      }
      catch
      {
        rc = string.Empty;
      }
      return rc;
    } // format
    #endregion
  } // class
}
