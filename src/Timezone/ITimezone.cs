/*
 * Contract for a time zone with an ID, a name, a base offset, daylight-saving periods and UTC
 * conversion; each daylight-saving entry carries its own date range and offset.
 */
using System;
using System.Collections.Generic;

namespace MelbeMex.Sys.Timezone
{
    public interface ITimezone
    {
        int ID { get; }
        string Name { get; }
        int Offset { get; }
        IList<ITimezoneDaylightSavings> DaylightSavings { get; }

        DateTime ToUtc(DateTime dateTime);
        DateTime FromUtc(DateTime dateTime);
    }
    
    public interface ITimezoneDaylightSavings
    {
        int ID { get; }
        DateTime StartDate { get; }
        DateTime EndDate { get; }
        int Offset { get; }
    }
}
