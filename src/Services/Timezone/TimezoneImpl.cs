/*
 * Represents one time zone with a standard offset in minutes and a list of daylight-saving
 * periods, and converts a time by shifting it by whichever offset applies.
 */
using System;
using System.Collections.Generic;
using MelbeMex.Sys.Timezone;

namespace MelbeMex.Sys.Services.Timezone
{
    public class TimezoneImpl : ITimezone
    {
        private string _name;
        private int _id;
        private int _offset;

        private List<TimezoneDaylightSavingsImpl> _daylightSavings;

        public TimezoneImpl(int id, string name, int offset, List<TimezoneDaylightSavingsImpl> daylightSavings)
        {
            _id = id;
            _name = name;
            _offset = offset;
            _daylightSavings = daylightSavings;
            // A null period list becomes empty, so the conversions never need a null check.
            if (_daylightSavings == null) _daylightSavings = new List<TimezoneDaylightSavingsImpl>();
        }

        #region ITimezone Members

        public int ID
        {
            get { return _id; }
        }

        public string Name
        {
            get { return _name; }
        }

        public int Offset
        {
            get { return _offset; }
        }

        public IList<ITimezoneDaylightSavings> DaylightSavings
        {
            get
            {
                // Copies into a new list on each call, because a List<TimezoneDaylightSavingsImpl>
                // cannot be returned as IList<ITimezoneDaylightSavings>; changes to the copy do
                // not reach the zone.
                List<ITimezoneDaylightSavings> list = new List<ITimezoneDaylightSavings>();
                foreach (TimezoneDaylightSavingsImpl entry in _daylightSavings)
                {
                    list.Add(entry);
                }
                return list;
            }
        }

        public DateTime ToUtc(DateTime dateTime)
        {
            int offset = _offset;
            // The first period whose start and end both bound the time, inclusive at both ends,
            // overrides the standard offset; for example, offset 600 with a matching period of 660
            // turns 08:00 into 19:00.
            foreach (TimezoneDaylightSavingsImpl daylight in _daylightSavings)
            {
                if (daylight.StartDate <= dateTime && daylight.EndDate >= dateTime)
                {
                    offset = daylight.Offset;
                    break;
                }
            }

            return dateTime.AddMinutes(offset);
        }

        public DateTime FromUtc(DateTime dateTime)
        {
            int offset = _offset;
            foreach (TimezoneDaylightSavingsImpl daylight in _daylightSavings)
            {
                if (daylight.StartDate <= dateTime && daylight.EndDate >= dateTime)
                {
                    offset = daylight.Offset;
                    break;
                }
            }

            // Applies the negated offset, the reverse of ToUtc, and checks the periods against the
            // given time as it is.
            return dateTime.AddMinutes(-offset);
        }

        #endregion
    }
}
