/*
 * Holds one daylight-saving period of a time zone: the ID of the zone it belongs to, its start and
 * end times, and the offset in minutes that TimezoneImpl uses instead of the standard offset when
 * a time falls inside the period.
 */
using System;
using MelbeMex.Sys.Timezone;

namespace MelbeMex.Sys.Services.Timezone
{
    public class TimezoneDaylightSavingsImpl : ITimezoneDaylightSavings
    {
        private int _id;
        private DateTime _startDate;
        private DateTime _endDate;
        private int _offset;

        public TimezoneDaylightSavingsImpl(int id, DateTime startDate, DateTime endDate, int offset)
        {
            _id = id;
            _startDate = startDate;
            _endDate = endDate;
            _offset = offset;
        }

        #region ITimezoneDaylightSavings Members

        public int ID
        {
            get { return _id; }
        }

        public DateTime StartDate
        {
            get { return _startDate; }
        }

        public DateTime EndDate
        {
            get { return _endDate; }
        }

        public int Offset
        {
            get { return _offset; }
        }

        #endregion
    }
}
