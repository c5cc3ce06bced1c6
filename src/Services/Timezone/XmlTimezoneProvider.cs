/*
 * Loads time zones and their daylight-saving periods from an XML file once, on first use, and
 * answers lookups and UTC conversions from cached maps. The file is read through the storage
 * service when StorageProvider is set, and straight from FileName otherwise. PopulateTimeZones
 * takes a double-checked lock, reads each Timezone element under the root with its DaylightSaving
 * children, and builds TimezoneImpl objects keyed by ID and by name. Every public member loads
 * first, so FileName and StorageProvider must be set before the first call.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using MelbeMex.Sys.Services.Storage;
using MelbeMex.Sys.Timezone;

namespace MelbeMex.Sys.Services.Timezone
{
    public class XmlTimezoneProvider : ProviderBaseClass, ITimezoneProvider, ITimezoneService
    {
        private Dictionary<int, TimezoneImpl> _timeZonesByID;
        private Dictionary<string, TimezoneImpl> _timeZonesByName;
        /// <summary>
        /// Used as a file path for XmlDocument.Load, or as the document name given to the storage
        /// service.
        /// </summary>
        private string _fileName = "Timezones.xml";
        private string _storageProvider;

        public XmlTimezoneProvider()
            : base("XmlTimezoneProvider", "Xml Timezone Provider")
        {
        }

        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        public string StorageProvider
        {
            get { return _storageProvider; }
            set { _storageProvider = value; }
        }

        private XmlDocument LoadDocument()
        {
            if (_storageProvider != null)
            {
                IStorageService storageService = StorageService.GetStorageService();
                return storageService.LoadXmlDocument(_storageProvider, _fileName);
            }
            else
            {
                XmlDocument doc = new XmlDocument();
                // With no XmlResolver, DTDs and external entities named in the file are not
                // fetched.
                doc.XmlResolver = null;
                doc.Load(_fileName);
                return doc;
            }
        }

        private void PopulateTimeZones()
        {
            if (_timeZonesByID == null)
            {
                lock(this)
                {
                    if (_timeZonesByID == null)
                    {
                        Dictionary<int, TimezoneImpl> timeZonesByID = new Dictionary<int, TimezoneImpl>();
                        _timeZonesByName = new Dictionary<string, TimezoneImpl>();
                        XmlDocument doc = LoadDocument();
                        // Only direct Timezone children of the root are read; each needs ID, Name
                        // and Offset attributes, and a missing one throws NullReferenceException.
                        XmlNodeList list = doc.DocumentElement.SelectNodes("Timezone");
                        foreach (XmlNode node in list)
                        {
                            List<TimezoneDaylightSavingsImpl> daylight = new List<TimezoneDaylightSavingsImpl>();

                            // Convert.ToInt32 throws FormatException for non-numeric text, which
                            // aborts the load.
                            int id = Convert.ToInt32(node.Attributes.GetNamedItem("ID").Value);

                            XmlNodeList daylightSavingsList = node.SelectNodes("DaylightSaving");
                            if (daylightSavingsList != null && daylightSavingsList.Count > 0)
                            {
                                foreach (XmlNode daylightSaving in daylightSavingsList)
                                {
                                    // Times must match the "yyyy-MM-dd HH:mm:ss" format exactly,
                                    // with a 24-hour clock; the null format provider means the
                                    // current culture is used.
                                    DateTime startDate = DateTime.ParseExact(daylightSaving.Attributes.GetNamedItem("StartDate").Value, "yyyy-MM-dd HH:mm:ss", null);
                                    DateTime endDate = DateTime.ParseExact(daylightSaving.Attributes.GetNamedItem("EndDate").Value, "yyyy-MM-dd HH:mm:ss", null);
                                    int offset = Convert.ToInt32(daylightSaving.Attributes.GetNamedItem("Offset").Value);

                                    // Each period takes its zone's ID, and the periods keep
                                    // document order, which is the order TimezoneImpl searches
                                    // them.
                                    daylight.Add(new TimezoneDaylightSavingsImpl(id, startDate, endDate, offset));
                                }
                            }

                            TimezoneImpl timezone = new TimezoneImpl(
                                id,
                                node.Attributes.GetNamedItem("Name").Value,
                                Convert.ToInt32(node.Attributes.GetNamedItem("Offset").Value),
                                daylight);
                            // Dictionary.Add throws ArgumentException on a repeated ID or name,
                            // which stops the load.
                            timeZonesByID.Add(id, timezone);
                            _timeZonesByName.Add(timezone.Name, timezone);
                        }
                        // Setting the ID map last marks the load as done for the null checks
                        // above.
                        _timeZonesByID = timeZonesByID;

                    }
                }
            }
        }


        #region ITimezoneProvider

        public ITimezone GetTimezoneByID(int id)
        {
            PopulateTimeZones();
            // Unlike the SQL provider, an unknown ID or name here throws KeyNotFoundException from
            // the indexer instead of returning null.
            return _timeZonesByID[id];
        }

        public ITimezone GetTimezoneByName(string name)
        {
            PopulateTimeZones();
            return _timeZonesByName[name];
        }

        public DateTime ToUtc(string timezoneName, DateTime dateTime)
        {
            PopulateTimeZones();
            TimezoneImpl timezone = _timeZonesByName[timezoneName];
            return timezone.ToUtc(dateTime);
        }

        public DateTime FromUtc(string timezoneName, DateTime dateTime)
        {
            PopulateTimeZones();
            TimezoneImpl timezone = _timeZonesByName[timezoneName];
            return timezone.FromUtc(dateTime);
        }

        public DateTime ToUtc(int timezoneID, DateTime dateTime)
        {
            PopulateTimeZones();
            TimezoneImpl timezone = _timeZonesByID[timezoneID];
            return timezone.ToUtc(dateTime);
        }

        public DateTime FromUtc(int timezoneID, DateTime dateTime)
        {
            PopulateTimeZones();
            TimezoneImpl timezone = _timeZonesByID[timezoneID];
            return timezone.FromUtc(dateTime);
        }

        public IList<ITimezone> GetTimezones()
        {
            PopulateTimeZones();
            // Returns a fresh list on each call, so callers cannot change the cache through it.
            List<ITimezone> timezones = new List<ITimezone>();
            foreach(TimezoneImpl timezone in _timeZonesByID.Values)
            {
                timezones.Add(timezone);
            }
            return timezones;
        }

        #endregion
    }
}
