using System;

namespace MelbeMex.Sys.GPS
{
    /// <summary>
    /// NMEA GPS string Axis class, base class for Latitude/Longitude values found in the 
    /// NMEA strings. Axis stores value in two formats:
    /// Format 1 - Degrees, Minutes, Seconds
    /// Format 2 - Degrees, Decimal Minutes
    /// </summary>
    public class GPSAxis : ICloneable
    {
        /// <summary>
        /// For latitude only North and South are used, for longitude only East and West.
        /// </summary>
        public enum CardinalPoint
        {
            North,
            South,
            East,
            West
        };
        internal int _degrees;
        internal int _minutes;
        internal double _seconds;
        /// <summary>
        /// Set by GPSModel; it is signed, negative for South and West, while the degrees, minutes
        /// and seconds fields stay unsigned.
        /// </summary>
        internal double _degreesAndDecimalMinutes;
        internal CardinalPoint _direction;

        /// <summary>
        /// Read accessor for Degrees of Axis
        /// </summary>
        public int Degrees
        {
            get
            {
                return _degrees;
            }
        }

        /// <summary>
        /// Read accessor for Minutes part of Axis
        /// </summary>
        public int Minutes
        {
            get
            {
                return _minutes;
            }
        }

        /// <summary>
        /// Read accessor for Seconds part of Axis
        /// </summary>
        public double Seconds
        {
            get
            {
                return _seconds;
            }
        }

        /// <summary>
        /// Read accessor for Degrees with decimal Minutes part of the Axis
        /// </summary>
        public double DegreesDecimalMinutes
        {
            get
            {
                return _degreesAndDecimalMinutes;
            }
        }

        /// <summary>
        /// Read accessor for Axis Cardinal Direction (N,S,E,W)
        /// </summary>
        public CardinalPoint Direction
        {
            get
            {
                return _direction;
            }
        }

        /// <summary>
        /// Every field is a value type, so this copy shares no state with the source.
        /// </summary>
        public object Clone()
        {
            GPSAxis newObj = new GPSAxis();
            newObj._degrees = _degrees;
            newObj._minutes = _minutes;
            newObj._seconds = _seconds;
            newObj._degreesAndDecimalMinutes = _degreesAndDecimalMinutes;
            newObj._direction = _direction;
            return newObj;
        }

    }
}
