/*
 * Runs the SQL-backed tag expansion and timezone services against a local TdsServer.
 * SqlServerFixture starts that server once per test class, seeds option and timezone rows, and
 * rewrites TaxiConfig.xml so its System DSN points at the server; it puts the original file back
 * on disposal. Each test's constructor then rebuilds the process-wide ServicesList from a settings
 * file. In that file, the SQL timezone services get their connection string through the
 * @Taxi:DSN.System tag, so the rewritten TaxiConfig.xml must be in place before any service is
 * resolved. Tests then read through the services or the options DAO and compare the results with
 * the seeded rows.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Xml;
using MelbeMex.Sys.Services;
using MelbeMex.Sys.Services.TagExpansion;
using MelbeMex.Sys.Services.Timezone;
using MelbeMex.Sys.TaxiConfig.InstalledOptions;
using SqlServerStandIn;
using Xunit;

namespace MelbeMex.Sys.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in on a free port with the shipped schema, adds the rows the
    /// tests read, and points the System DSN of TaxiConfig.xml at it.
    /// </summary>
    public class SqlServerFixture : IDisposable
    {
        /// <summary>
        /// Stored as the GPS option's settings. The tests expect tags to read Server's Port
        /// attribute (5000), its Name child, and LinkIP with LinkPort as one endpoint. They also
        /// expect the DAO to return this exact text.
        /// </summary>
        public const string Fragment = "<Server Port=\"5000\"><Name>gps</Name></Server><LinkIP>127.0.0.1</LinkIP><LinkPort>6100</LinkPort>";

        private readonly TdsServer _server;
        /// <summary>
        /// TaxiConfig.xml beside the test binaries, which this fixture overwrites for the life of
        /// the test class.
        /// </summary>
        private readonly string _taxiConfig = Path.Combine(Win32.GetBaseDirectory(), "TaxiConfig.xml");
        /// <summary>
        /// Contents of TaxiConfig.xml as found at start-up, written back by Dispose.
        /// </summary>
        private readonly string _shipped;

        public SqlServerFixture()
        {
            // Port 0 leaves the choice of port to the server, whose actual port is read back
            // through Port below. The schema script comes from the Data folder beside the
            // binaries.
            _server = new TdsServer(0, Path.Combine(Win32.GetBaseDirectory(), "Data", "Taxi.sql"));
            // Read before the overwrite below; otherwise Dispose would restore the rewritten file
            // instead of the shipped one.
            _shipped = File.ReadAllText(_taxiConfig);
            // Pooling=false makes every Open start a new connection to the server rather than
            // reuse a pooled one.
            string connectionString = string.Format("Data Source=127.0.0.1,{0};Initial Catalog=Taxi;User ID=sa;Password=taxi;Pooling=false", _server.Port);
            // Replaces the whole file with a single System DSN, so anything else the shipped file
            // holds is absent while these tests run.
            File.WriteAllText(_taxiConfig, "<TaxiConfig><DSN Name=\"System\">" + connectionString + "</DSN></TaxiConfig>");

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                // GPS is installed with settings. Email is installed with a null settings column.
                // Storage gets no row at all, which the tests read as not installed.
                Insert(connection, "INSERT INTO T_InstalledOptions VALUES (@a, @b)", (int)InstalledOptions.GPS, Fragment);
                Insert(connection, "INSERT INTO T_InstalledOptions VALUES (@a, @b)", (int)InstalledOptions.Email, DBNull.Value);
                // Both table pairs get the same rows, so SqlTaxi and SqlTracking see identical
                // data whichever tables each schema reads.
                foreach (string table in new[] { "T_TaxiTimezones", "T_Timezones" })
                {
                    // An offset is the minutes added to local time to give UTC. For example, 10:00
                    // local in Melbourne plus -600 minutes gives 00:00 UTC.
                    Insert(connection, "INSERT INTO " + table + " VALUES (@a, @b, @c)", 1, "Melbourne", -600);
                    Insert(connection, "INSERT INTO " + table + " VALUES (@a, @b, @c)", 5, "Mexico City", 360);
                }
                foreach (string table in new[] { "T_TaxiTimezoneDaylightSaving", "T_TimezoneDaylightSaving" })
                {
                    // A single daylight-saving period, for timezone 1 only. Between the two
                    // instants its offset of -660 minutes replaces -600.
                    Insert(connection, "INSERT INTO " + table + " VALUES (@a, @b, @c, @d)",
                        1, new DateTime(2025, 10, 5, 2, 0, 0), new DateTime(2026, 4, 5, 2, 59, 59), -660);
                }
            }
        }

        private static void Insert(SqlConnection connection, string sql, params object[] values)
        {
            SqlCommand command = new SqlCommand(sql, connection);
            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue("@" + (char)('a' + i), values[i]);
            }
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Restores the shipped TaxiConfig.xml before stopping the server.
        /// </summary>
        public void Dispose()
        {
            File.WriteAllText(_taxiConfig, _shipped);
            _server.Dispose();
        }
    }

    /// <summary>
    /// Joins the ServicesList collection so no other test rebuilds the process-wide services while
    /// these run.
    /// </summary>
    [Collection("ServicesList")]
    public class SqlJobsTests : IClassFixture<SqlServerFixture>
    {
        /// <summary>
        /// {0} is filled with SqlService three times. SqlService leaves its Sql section open, so
        /// each '&lt;/section&gt;&lt;/section&gt;' after ActiveSchema closes the Sql section and
        /// then the service section. The three services differ only in ActiveSchema.
        /// </summary>
        private const string Services = @"<configurations><configuration><section key='Services'>
  <section key='TagExpansionService'>
    <add key='type' value='MelbeMex.Sys.Services.TagExpansion.TagExpansionService' />
    <add key='DefaultProvider' value='Options' />
    <section key='Options'><add key='type' value='MelbeMex.Sys.TaxiConfig.InstalledOptions.TaxiInstalledOptionTagProvider' /></section>
    <section key='Taxi'><add key='type' value='MelbeMex.Sys.TaxiConfig.TaxiConfigTagProvider' /></section>
  </section>
  <section key='SqlTaxi'>{0}<add key='ActiveSchema' value='Taxi' /></section></section>
  <section key='SqlTracking'>{0}<add key='ActiveSchema' value='Tracking' /></section></section>
  <section key='SqlNope'>{0}<add key='ActiveSchema' value='Nope' /></section></section>
</section></configuration></configurations>";

        /// <summary>
        /// Timezone service body. Its Sql provider resolves the connection string through the Taxi
        /// tag provider, which reads the System DSN the fixture wrote.
        /// </summary>
        private const string SqlService = @"
    <add key='type' value='MelbeMex.Sys.Services.Timezone.TimezoneService' />
    <add key='DefaultProvider' value='Sql' />
    <section key='Sql'>
      <add key='type' value='MelbeMex.Sys.Services.Timezone.SqlTimezoneProvider' />
      <add key='ConnectionStringTag' value='@Taxi:DSN.System' />";

        public SqlJobsTests()
        {
            // xUnit creates a new instance for each test, so this runs before every test and
            // replaces whatever services an earlier test left.
            ServicesList.Instance.Initialise(SettingsFiles.Load(string.Format(Services, SqlService)).GetConfigSection("Services"));
        }

        [Fact]
        public void InstalledOptionTagsReadTheOptionsTable()
        {
            // Unprefixed tags go through the Options provider configured as DefaultProvider; the
            // @Options: tag below names that provider explicitly.
            ITagExpansionService tags = TagExpansionService.GetTagExpansionService();

            // Enabled reflects whether a row exists: GPS has one, Storage has none.
            Assert.Equal("True", tags.GetString("GPS.Enabled"));
            Assert.Equal("False", tags.GetString("Storage.Enabled"));
            // The last segment after an element path reads either an attribute (Port) or a child
            // element's text (Name).
            Assert.Equal("5000", tags.GetString("GPS.Data.Server.Port"));
            Assert.Equal("gps", tags.GetString("GPS.Data.Server.Name"));
            // Naming an element with no further segment returns its inner XML.
            Assert.Equal("<Name>gps</Name>", tags.GetString("@Options:GPS.Data.Server"));
            // Both are null: Storage has no row, and Email's row has no settings.
            Assert.Null(tags.GetString("Storage.Data.Server"));
            Assert.Null(tags.GetString("Email.Data.Server"));
            Assert.Equal(new object[] { "127.0.0.1", 6100 },
                new object[] { tags.GetNetworkEndPoint("GPS.Data.Link").Address, tags.GetNetworkEndPoint("GPS.Data.Link").Port });
        }

        [Fact]
        public void InvalidOptionTagsThrowArgumentException()
        {
            ITagExpansionService tags = TagExpansionService.GetTagExpansionService();

            // Each tag is malformed in a different way. In order: an option name alone, an unknown
            // option name, lower-case gps, an unknown second segment, an element absent from the
            // fragment, and a segment below a text-only element.
            foreach (string tag in new[] { "GPS", "Taxi.Enabled", "gps.Enabled", "GPS.Other", "GPS.Data.Nope", "GPS.Data.Server.Name.Nope" })
            {
                ArgumentException ex = Assert.Throws<ArgumentException>(() => tags.GetString(tag));
                Assert.Contains("'" + tag + "'", ex.Message);
            }
            // Storage has no settings to take an endpoint from, and Server holds no IP and port
            // pair, so both are refused.
            Assert.Contains("not valid for EndPoint", Assert.Throws<ArgumentException>(() => tags.GetNetworkEndPoint("Storage.Data.Link")).Message);
            Assert.Throws<ArgumentException>(() => tags.GetNetworkEndPoint("GPS.Data.Server"));
        }

        [Fact]
        public void OptionSettingsComeBackAsTheStoredFragment()
        {
            InstalledOptionsDAO dao = new InstalledOptionsDAO();

            // The stored text comes back unchanged, while DocumentElement is a Fragment element
            // wrapped around it.
            InstalledOptionSettings settings = dao.GetSettings(InstalledOptions.GPS);
            Assert.Equal(SqlServerFixture.Fragment, settings.XmlFragment);
            Assert.Equal("Fragment", settings.DocumentElement.Name);
            // Being installed and having settings are separate: Email is installed but has none,
            // and Storage is neither.
            Assert.True(dao.GetInstalled(InstalledOptions.Email));
            Assert.Null(dao.GetSettings(InstalledOptions.Email));
            Assert.False(dao.GetInstalled(InstalledOptions.Storage));
            Assert.Null(dao.GetSettings(InstalledOptions.Storage));

            // Server/Backup does not exist yet; the final XmlFragment shows that GetNodeFromPath
            // created Backup under Server.
            XmlNode server = InstalledOptionsHandler.GetNodeFromPath(settings.DocumentElement, "Server/Backup");
            InstalledOptionsHandler.SetAttributeForNode(server, "Port", "5001");
            InstalledOptionsHandler.SetAttributeForNode(settings.DocumentElement.SelectSingleNode("Server"), "Port", "5002");
            InstalledOptionsHandler.AppendChildNode(settings.DocumentElement, "Extra");
            // GetAttributeFromNode returns its third argument when the attribute is absent, as the
            // Host lookup shows.
            Assert.Equal("5001", InstalledOptionsHandler.GetAttributeFromNode(server, "Port", "0"));
            Assert.Equal("0", InstalledOptionsHandler.GetAttributeFromNode(server, "Host", "0"));
            // XmlFragment reflects the edited document, so all three changes appear in the text.
            Assert.Equal("<Server Port=\"5002\"><Name>gps</Name><Backup Port=\"5001\" /></Server><LinkIP>127.0.0.1</LinkIP><LinkPort>6100</LinkPort><Extra />",
                settings.XmlFragment);
            // A settings object with no fragment yields an empty string, while malformed text
            // fails at construction.
            Assert.Equal("", new InstalledOptionSettings().XmlFragment);
            Assert.Throws<XmlException>(() => new InstalledOptionSettings("<open>"));
        }

        [Theory]
        [InlineData("SqlTaxi")]
        [InlineData("SqlTracking")]
        public void SqlTimezonesConvertInsideAndOutsideDaylightSaving(string service)
        {
            // Both services must give the same answers because the fixture seeded both table pairs
            // identically.
            ITimezoneService zones = TimezoneService.GetTimezoneService(service);

            // A January local time lies inside the daylight-saving row, so -660 applies: 10:00
            // local becomes 23:00 UTC on the previous day.
            Assert.Equal(new DateTime(2026, 1, 10, 23, 0, 0), zones.ToUtc("Melbourne", new DateTime(2026, 1, 11, 10, 0, 0)));
            // Looked up by ID. A June time lies outside the period, so the base -600 turns 10:00
            // local into 00:00 UTC.
            Assert.Equal(new DateTime(2026, 6, 11, 0, 0, 0), zones.ToUtc(1, new DateTime(2026, 6, 11, 10, 0, 0)));
            Assert.Equal(new DateTime(2026, 1, 11, 10, 0, 0), zones.FromUtc("Melbourne", new DateTime(2026, 1, 10, 23, 0, 0)));
            // FromUtc subtracts the offset: Mexico City's 360 minutes turn 12:00 UTC into 06:00
            // local.
            Assert.Equal(new DateTime(2026, 3, 1, 6, 0, 0), zones.FromUtc(5, new DateTime(2026, 3, 1, 12, 0, 0)));
            // Two timezones were seeded and only ID 1 has a daylight-saving period. An unknown
            // name returns null rather than throwing.
            Assert.Equal(2, zones.GetTimezones().Count);
            Assert.Single(zones.GetTimezoneByID(1).DaylightSavings);
            Assert.Null(zones.GetTimezoneByName("Atlantis"));
        }

        [Fact]
        public void UnknownSchemaIsNotSupported()
        {
            // Getting the service succeeds; the unsupported schema only surfaces when a query
            // runs.
            ITimezoneService zones = TimezoneService.GetTimezoneService("SqlNope");

            Assert.Equal("The schema 'Nope' is not currently supported", Assert.Throws<NotSupportedException>(() => zones.GetTimezones()).Message);
        }
    }
}
