/*
 * Loads every time zone and its daylight-saving periods from a SQL database once, on first use,
 * and answers lookups and UTC conversions from the cached maps. The connection string comes from
 * the tag expansion service through ConnectionStringTag, and the queries and column names come
 * from the schema that ActiveSchema selects. PopulateTimeZones guards the load with a
 * double-checked lock. It reads the daylight-saving rows first to group them by zone ID, then
 * reads the zones and attaches each zone's periods. Every public member calls PopulateTimeZones
 * before touching the maps, so ConnectionStringTag and ActiveSchema must be set before the first
 * call, and later changes have no effect on the cached data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using MelbeMex.Sys.Data;
using MelbeMex.Sys.Services.Storage;
using MelbeMex.Sys.Services.TagExpansion;
using MelbeMex.Sys.Timezone;

namespace MelbeMex.Sys.Services.Timezone
{
    public class SqlTimezoneProvider : ProviderBaseClass, ITimezoneProvider, ITimezoneService
    {
        #region Inner Classes
        /// <summary>
        /// Holds the command text, command type and column names for one database layout, so the
        /// same loading code can read either of the two layouts registered in the constructor.
        /// </summary>
        private class TimezoneSchema
        {
            #region Private Data
            private string _timeZoneCommand;
            private CommandType _timeZoneCommandType = CommandType.Text;
            private string _daylightSavingsCommand;
            private CommandType _daylightSavingsCommandType = CommandType.Text;

            private string _timeZoneIDField;
            private string _timezoneNameField;
            private string _timezoneOffsetField;
            private string _daylightSavingsIDField;
            private string _daylightSavingsStartDateField;
            private string _daylightSavingsEndDateField;
            #endregion

            #region Constructors

            public TimezoneSchema(
                string timeZoneCommand, CommandType timeZoneCommandType, string daylightSavingsCommand, CommandType daylightSavingsCommandType, 
                string timeZoneIDField, string timezoneNameField, string timezoneOffsetField, string daylightSavingsIDField, string daylightSavingsStartDateField, string daylightSavingsEndDateField)
            {
                _timeZoneCommand = timeZoneCommand;
                _timeZoneCommandType = timeZoneCommandType;
                _timeZoneIDField = timeZoneIDField;
                _timezoneNameField = timezoneNameField;
                _timezoneOffsetField = timezoneOffsetField;
                _daylightSavingsCommand = daylightSavingsCommand;
                _daylightSavingsCommandType = daylightSavingsCommandType;
                _daylightSavingsIDField = daylightSavingsIDField;
                _daylightSavingsStartDateField = daylightSavingsStartDateField;
                _daylightSavingsEndDateField = daylightSavingsEndDateField;
            }
            #endregion

            #region Properties

            public string TimeZoneCommand
            {
                get { return _timeZoneCommand; }
            }
            public CommandType TimeZoneCommandType
            {
                get { return _timeZoneCommandType;}
            }

            public string DaylightSavingsCommand
            {
                get { return _daylightSavingsCommand; }
            }
            public CommandType DaylightSavingsCommandType
            {
                get { return _daylightSavingsCommandType; }
            }

            public string TimeZoneIDField
            {
                get { return _timeZoneIDField; }
            }

            public string TimezoneNameField
            {
                get { return _timezoneNameField; }
            }

            public string TimezoneOffsetField
            {
                get { return _timezoneOffsetField; }
            }

            public string DaylightSavingsIDField
            {
                get { return _daylightSavingsIDField; }
            }

            public string DaylightSavingsStartDateField
            {
                get { return _daylightSavingsStartDateField; }
            }

            public string DaylightSavingsEndDateField
            {
                get { return _daylightSavingsEndDateField; }
            }
            #endregion
        }
        #endregion

        #region Private Data
        private Dictionary<int, TimezoneImpl> _timeZonesByID;
        private Dictionary<string, TimezoneImpl> _timeZonesByName;
        private string _connectionStringTag;
        private Dictionary<string, TimezoneSchema> _schemas = new Dictionary<string, TimezoneSchema>();
        /// <summary>
        /// Key into _schemas; an unknown value makes the first load throw NotSupportedException.
        /// </summary>
        private string _activeSchema = "Taxi";
        #endregion
        #region Constructors
		public SqlTimezoneProvider()
			: base("SqlTimezoneProvider", "Sources Timezones from Sql Database")
		{
            // Taxi calls stored procedures, while Tracking runs plain SELECT queries, names the
            // zone key column ID, and names the period columns StartDS and EndDS.
            _schemas.Add("Taxi", new TimezoneSchema("usp_TimezonesRetrieveAll", CommandType.StoredProcedure, "usp_TimezoneDaylightSavingGet", CommandType.StoredProcedure, 
                "TimezoneID", "Name", "Offset", "TimezoneID", "StartDate", "EndDate"));
            _schemas.Add("Tracking", new TimezoneSchema("SELECT * FROM T_Timezones", CommandType.Text, "SELECT * FROM T_TimezoneDaylightSaving", CommandType.Text, 
                "ID", "Name", "Offset", "TimezoneID", "StartDS", "EndDS"));
        }
        #endregion 

        #region Properties
        public string ConnectionStringTag
        {
            get { return _connectionStringTag; }
            set { _connectionStringTag = value; }
        }

        public string ActiveSchema
        {
            get { return _activeSchema; }
            set { _activeSchema = value; }
        }
        #endregion

        #region Helper Methods
        private string GetConnectionString()
        {
            // Use the tag expansion service to retrieve the connection string
            ITagExpansionService service = TagExpansionService.GetTagExpansionService();
            // The tag may carry a provider prefix such as "@Name:Tag", which the tag expansion
            // service uses to choose where the string comes from.
            string value = service.GetString(_connectionStringTag);
            // A null connection string stops the load here with ArgumentNullException, before any
            // connection is made.
            if (value == null) throw new System.ArgumentNullException(string.Format("The ConnectionStringTag '{0}' returned a null connection string", _connectionStringTag));

            return value;
        }
        private TimezoneSchema GetSchema()
        {
            TimezoneSchema schema = null;
            if(!_schemas.TryGetValue(_activeSchema, out schema)) throw new System.NotSupportedException(string.Format("The schema '{0}' is not currently supported", _activeSchema == null ? "<null>" : _activeSchema));
            return schema;
        }
        /// <summary>
        /// Returns the periods grouped by zone ID and creates the list for an ID on its first row;
        /// rows keep the order the command returns them in, which is the order TimezoneImpl later
        /// scans them.
        /// </summary>
        private Dictionary<int, List<TimezoneDaylightSavingsImpl>> LoadDaylightSavings(SqlConnection connection, TimezoneSchema schema)
        {
            Dictionary<int, List<TimezoneDaylightSavingsImpl>> daylightSavings = new Dictionary<int, List<TimezoneDaylightSavingsImpl>>();

            SqlCommand cmd = new SqlCommand(schema.DaylightSavingsCommand, connection);
            cmd.CommandType = schema.DaylightSavingsCommandType;
            SqlDataReader reader = cmd.ExecuteReader();
            try
            {
                while(reader.Read())
                {
                    // The direct casts need int and DateTime columns without nulls; a DBNull or
                    // any other column type throws InvalidCastException and aborts the whole load.
                    int timezoneID = (int)reader[schema.DaylightSavingsIDField];
                    List<TimezoneDaylightSavingsImpl> timezones = null;
                    if(!daylightSavings.TryGetValue(timezoneID, out timezones))
                    {
                        timezones = new List<TimezoneDaylightSavingsImpl>();
                        daylightSavings.Add(timezoneID, timezones);
                    }
                    // Each period's offset is read from the column named by TimezoneOffsetField,
                    // the same name the schema uses for a zone's standard offset.
                    TimezoneDaylightSavingsImpl timezone = new TimezoneDaylightSavingsImpl(
                        timezoneID, 
                        (DateTime)reader[schema.DaylightSavingsStartDateField], 
                        (DateTime)reader[schema.DaylightSavingsEndDateField], 
                        (int)reader[schema.TimezoneOffsetField]);
                    timezones.Add(timezone);
                }
            }
            finally
            {
                reader.Close();
            }

            return daylightSavings;
        }
        private void PopulateTimeZones()
        {
            // Double-checked lock: the outer test skips locking once the data is loaded, and the
            // inner test stops a thread that waited on the lock from loading a second time.
            if (_timeZonesByID == null)
            {
                lock(this)
                {
                    if (_timeZonesByID == null)
                    {
                        // Build the collections
                        Dictionary<int, TimezoneImpl> timeZonesByID = new Dictionary<int, TimezoneImpl>();
                        // Both maps are filled as locals and published only at the end, so a
                        // failed load leaves the fields null and the next call tries again.
                        Dictionary<string, TimezoneImpl> timeZonesByName = new Dictionary<string, TimezoneImpl>();

                        // The schema and connection string are resolved inside the lock, so a bad
                        // ActiveSchema or tag throws here on every call until it is corrected.
                        TimezoneSchema schema = GetSchema();
                        string connectionString = GetConnectionString();
                        SqlConnection connection = new SqlConnection(connectionString);
                        try
                        {
                            // One open connection serves both commands; the daylight-saving read
                            // finishes and closes its reader before the zone command runs.
                            connection.Open();
                            // First load all the daylight savings
                            Dictionary<int, List<TimezoneDaylightSavingsImpl>> daylightSavings = LoadDaylightSavings(connection, schema);


                            // Zones with no daylight-saving rows get an empty list, so every zone
                            // has a non-null period list.
                            SqlCommand cmd = new SqlCommand(schema.TimeZoneCommand, connection);
                            cmd.CommandType = schema.TimeZoneCommandType;
                            SqlDataReader reader = cmd.ExecuteReader();
                            try
                            {
                                while(reader.Read())
                                {
                                    int id = (int)reader[schema.TimeZoneIDField];
                                    List<TimezoneDaylightSavingsImpl> ds = null;
                                    if(!daylightSavings.TryGetValue(id, out ds))
                                    {
                                        ds = new List<TimezoneDaylightSavingsImpl>();
                                    }
                                    TimezoneImpl timezone = new TimezoneImpl(id, (string)reader[schema.TimezoneNameField], (int)reader[schema.TimezoneOffsetField], ds);
                                    // Dictionary.Add throws ArgumentException on a repeated ID or
                                    // name, which aborts the load with nothing cached.
                                    timeZonesByID.Add(id, timezone);
                                    timeZonesByName.Add(timezone.Name, timezone);
                                }
                            }
                            finally
                            {
                                reader.Close();
                            }
                        }
                        finally
                        {
                            // The finally blocks close the reader and the connection even when a
                            // read or a cast throws.
                            connection.Close();
                        }
                        // The name map is assigned before the ID map because _timeZonesByID is the
                        // field the null checks test; once it is set, both maps are in place.
                        _timeZonesByName = timeZonesByName;
                        _timeZonesByID = timeZonesByID;
                    }
                }
            }
        }
        #endregion

        #region ITimezoneProvider Members

        /// <summary>
        /// Explicit implementation that exposes the base class Name, "SqlTimezoneProvider", through
        /// ITimezoneProvider.
        /// </summary>
        string ITimezoneProvider.Name
        {
            get { return Name; }
        }
        #endregion

        #region ITimezoneService Members

        ITimezone ITimezoneService.GetTimezoneByID(int id)
        {
            // Loads the cache on first use; a database error throws from here, and the load is
            // retried on the next call.
            PopulateTimeZones();
            TimezoneImpl timezone = null;
            // Returns null for an unknown ID instead of throwing; GetTimezoneByName below does the
            // same for an unknown name.
            if (_timeZonesByID.TryGetValue(id, out timezone)) return timezone;
            return null;
        }

        ITimezone ITimezoneService.GetTimezoneByName(string name)
        {
            PopulateTimeZones();
            TimezoneImpl timezone = null;
            if (_timeZonesByName.TryGetValue(name, out timezone)) return timezone;
            return null;
        }

        DateTime ITimezoneService.ToUtc(string timezoneName, DateTime dateTime)
        {
            PopulateTimeZones();
            // The indexer throws KeyNotFoundException for an unknown name, and the ID-based
            // conversions below do the same for an unknown ID.
            TimezoneImpl timezone = _timeZonesByName[timezoneName];
            return timezone.ToUtc(dateTime);
        }

        DateTime ITimezoneService.FromUtc(string timezoneName, DateTime dateTime)
        {
            PopulateTimeZones();
            TimezoneImpl timezone = _timeZonesByName[timezoneName];
            return timezone.FromUtc(dateTime);
        }

        DateTime ITimezoneService.ToUtc(int timezoneID, DateTime dateTime)
        {
            PopulateTimeZones();
            TimezoneImpl timezone = _timeZonesByID[timezoneID];
            return timezone.ToUtc(dateTime);
        }

        DateTime ITimezoneService.FromUtc(int timezoneID, DateTime dateTime)
        {
            PopulateTimeZones();
            TimezoneImpl timezone = _timeZonesByID[timezoneID];
            return timezone.FromUtc(dateTime);
        }

        IList<ITimezone> ITimezoneService.GetTimezones()
        {
            PopulateTimeZones();
            List<ITimezone> timezones = new List<ITimezone>();
            // Builds a new list on each call, so callers can change it without touching the cache;
            // the order is whatever the ID map enumerates.
            foreach(var timezone in _timeZonesByID.Values)
            {
                timezones.Add(timezone);
            }
            return timezones;
        }

        #endregion
    }
}
