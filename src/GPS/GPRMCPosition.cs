/*
 * Holds the latest fix decoded from RMC and GGA sentences in internal fields, which only code in
 * the same assembly can write, and exposes each one through a read-only property. Latitude and
 * Longitude return the same GPSAxis objects every time. Callers holding one of them therefore see
 * later changes made through it. Every value except _fix starts at its type's default until
 * written.
 */
namespace MelbeMex.Sys.GPS
{
    /// <summary>
    /// The position, time and motion read from RMC and GGA sentences. GPSModel writes the
    /// internal fields; callers read the properties.
    /// </summary>
    public class GPRMCPosition
    {
        /// <summary>
        /// Kind of fix given by the mode field of an RMC sentence.
        /// </summary>
        public enum ModeIndicatorTypes
        {
            /// <summary>
            /// Unknown is the enum's default value, so ModeIndicator reads Unknown until a mode has
            /// been stored.
            /// </summary>
            Unknown,
            Autonomous,
            Differential,
            Estimated,
            DataNotValid
        }

        /// <summary>
        /// Nothing in this class replaces these objects, so the properties always hand out these
        /// same instances.
        /// </summary>
        internal GPSAxis _latitude = new GPSAxis();
        internal GPSAxis _longitude = new GPSAxis();
        /// <summary>
        /// -1 until the first RMC status is known, then 1 with a fix and 0 without.
        /// </summary>
        internal int _fix = -1;
        /// <summary>
        /// The time and date parts start at zero. For Month and Day zero is not a valid value, so
        /// zero there means the field has not been written yet.
        /// </summary>
        internal int _hour;
        internal int _minute;
        internal int _second;
        internal int _millisecond;
        internal int _year;
        internal int _month;
        internal int _day;
        /// <summary>
        /// Both speeds are stored, and nothing in this class derives one from the other; at 1.852
        /// km/h per knot, 10 knots is 18.52 km/h.
        /// </summary>
        internal double _speedAsKnots;
        internal double _speedAsKmh;
        internal double _heading;
        internal double _magneticVariation;
        internal GPSAxis.CardinalPoint _magneticVariationDirection;
        internal uint _satelliteCount;
        internal ModeIndicatorTypes _modeIndicator;

        public GPSAxis Latitude
        {
            get { return _latitude; }
        }

        public GPSAxis Longitude
        {
            get { return _longitude; }
        }

        /// <summary>
        /// Check for -1, meaning no RMC status has been seen yet, before testing for 1 or 0.
        /// </summary>
        public int Fix
        {
            get { return _fix; }
        }

        public int Hour
        {
            get { return _hour; }
        }

        public int Minute
        {
            get { return _minute; }
        }

        public int Second
        {
            get { return _second; }
        }

        public int Millisecond
        {
            get { return _millisecond; }
        }

        public int Year
        {
            get { return _year; }
        }

        public int Month
        {
            get { return _month; }
        }

        public int Day
        {
            get { return _day; }
        }

        public double SpeedAsKnots
        {
            get { return _speedAsKnots; }
        }

        public double SpeedAsKmh
        {
            get { return _speedAsKmh; }
        }

        public double Heading
        {
            get { return _heading; }
        }

        public double MagneticVariation
        {
            get { return _magneticVariation; }
        }

        public GPSAxis.CardinalPoint MagneticVariationDirection
        {
            get { return _magneticVariationDirection; }
        }

        public uint SatelliteCount
        {
            get { return _satelliteCount; }
        }

        public ModeIndicatorTypes ModeIndicator
        {
            get { return _modeIndicator; }
        }
    }
}
