/*
 * Time zone lookup and UTC conversion contract, addressable by numeric ID or by name; a provider
 * is a service that also exposes a Name.
 */
using System;
using System.Collections.Generic;
using MelbeMex.Sys.Timezone; 

namespace MelbeMex.Sys.Services.Timezone
{
    public interface ITimezoneProvider : ITimezoneService
    {
        string Name { get; }
    }
    
    
    public interface ITimezoneService
    {
        ITimezone GetTimezoneByID(int id);
        ITimezone GetTimezoneByName(string name);
        /// <summary>
        /// ToUtc and FromUtc are paired conversions keyed by zone name, and the int overloads below
        /// do the same by zone ID.
        /// </summary>
        DateTime ToUtc(string timezoneName, DateTime dateTime);
        DateTime FromUtc(string timezoneName, DateTime dateTime);
        DateTime ToUtc(int timezoneID, DateTime dateTime);
        DateTime FromUtc(int timezoneID, DateTime dateTime);
        IList<ITimezone> GetTimezones();
    }
}
