/*
 * Loads one settings document describing tag expansion, storage and time zone services into
 * ServicesList.Instance before each test. The tests check how services and providers are created
 * and named, how lookups by default or by name resolve, and what each lookup throws when something
 * is missing. Storage tests go through the Files provider rooted at _folder. Time zone tests read
 * zone data either through the App storage provider or straight from a Timezones.xml file in the
 * base directory. The shared collection keeps these tests from running alongside the email tests,
 * which also fill ServicesList.Instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using MelbeMex.Sys.Config;
using MelbeMex.Sys.IO.Network;
using MelbeMex.Sys.Services;
using MelbeMex.Sys.Services.Storage;
using MelbeMex.Sys.Services.TagExpansion;
using MelbeMex.Sys.Services.Timezone;
using MelbeMex.Sys.TaxiConfig;
using MelbeMex.Sys.Timezone;
using Xunit;

namespace MelbeMex.Sys.Tests
{
    [Collection("ServicesList")]
    public class ServicesTests
    {
        /// <summary>
        /// Each service section names its class under type and its providers as nested sections;
        /// DefaultProvider picks the provider used when a call names none. {0} becomes the storage
        /// base folder and {1} the time zone file path. The custom block gives the Fleet provider
        /// one string tag and one endpoint tag.
        /// </summary>
        private const string Services = @"<configurations><configuration><section key='Services'>
  <section key='TagExpansionService'>
    <add key='type' value='MelbeMex.Sys.Services.TagExpansion.TagExpansionService' />
    <add key='DefaultProvider' value='Static' />
    <section key='Static'><add key='type' value='MelbeMex.Sys.Services.TagExpansion.StaticTagProvider' /></section>
    <section key='Taxi'><add key='type' value='MelbeMex.Sys.TaxiConfig.TaxiConfigTagProvider' /></section>
    <section key='Fleet'>
      <add key='type' value='MelbeMex.Sys.Services.TagExpansion.StaticTagProvider' />
      <custom><String Name='BaseName'>Depot North</String><NetworkEndPoint Name='Backup' IPAddress='127.0.0.1' Port='9000' /></custom>
    </section>
  </section>
  <section key='StorageService'>
    <add key='type' value='MelbeMex.Sys.Services.Storage.StorageService' />
    <section key='Files'>
      <add key='type' value='MelbeMex.Sys.Services.Storage.FileSystemStorageProvider' />
      <add key='BasePath' value='{0}' />
      <add key='BufferLowerLimit' value='16' />
    </section>
    <section key='App'><add key='type' value='MelbeMex.Sys.Services.Storage.FileSystemStorageProvider' /></section>
  </section>
  <section key='TimezoneService'>
    <add key='type' value='MelbeMex.Sys.Services.Timezone.TimezoneService' />
    <add key='DefaultProvider' value='Xml' />
    <section key='Xml'>
      <add key='type' value='MelbeMex.Sys.Services.Timezone.XmlTimezoneProvider' />
      <add key='StorageProvider' value='App' />
    </section>
  </section>
  <section key='FileTimezones'>
    <add key='type' value='MelbeMex.Sys.Services.Timezone.TimezoneService' />
    <add key='DefaultProvider' value='File' />
    <section key='File'>
      <add key='type' value='MelbeMex.Sys.Services.Timezone.XmlTimezoneProvider' />
      <add key='FileName' value='{1}' />
    </section>
  </section>
</section></configuration></configurations>";

        /// <summary>
        /// The base folder the Files provider is configured with.
        /// </summary>
        private readonly string _folder;

        public ServicesTests()
        {
            _folder = SettingsFiles.Folder();
            // xUnit builds a new instance for each test, so Initialise runs again before every
            // test with the same settings.
            ConfigurationSettings settings = SettingsFiles.Load(string.Format(Services,
                _folder, Path.Combine(Win32.GetBaseDirectory(), "Timezones.xml")));
            ServicesList.Instance.Initialise(settings.GetConfigSection("Services"));
        }

        private static ServiceBaseClass Service(string name)
        {
            return (ServiceBaseClass)ServicesList.Instance[name];
        }

        private IStorageProvider Files
        {
            // Looked up on each access, so it always uses the services from the latest
            // initialisation.
            get { return (IStorageProvider)Service("StorageService").GetProvider("Files"); }
        }

        [Fact]
        public void ServicesAndProvidersAreMadeNamedAndConfiguredFromSettings()
        {
            // A call without a name returns the service under its default key, the same object the
            // list holds.
            Assert.Same(ServicesList.Instance["TimezoneService"], TimezoneService.GetTimezoneService());
            Assert.Same(ServicesList.Instance["TagExpansionService"], TagExpansionService.GetTagExpansionService());
            Assert.Same(ServicesList.Instance["StorageService"], StorageService.GetStorageService());

            ServiceBaseClass storage = Service("StorageService");
            // Providers enumerate in settings order, and each takes its section key as its name.
            Assert.Equal(new[] { "Files", "App" }, storage.Cast<IProvider>().Select(p => p.Name));
            FileSystemStorageProvider files = (FileSystemStorageProvider)storage.GetProvider("Files");
            Assert.Equal(_folder, files.BasePath);
            Assert.Equal(16, files.BufferLowerLimit);
            Assert.Equal("Static", Service("TagExpansionService").DefaultProvider);
            Assert.Equal("Xml", ((XmlTimezoneProvider)Service("TimezoneService").GetProvider("Xml")).Name);
            // An unknown provider name gives null here, whereas the service calls below throw.
            Assert.Null(storage.GetProvider("Nope"));
            // The @Provider:Name form sends a lookup to a named provider instead of the default
            // one; both tags come from the Fleet custom block.
            Assert.Equal("Depot North", TagExpansionService.GetTagExpansionService().GetString("@Fleet:BaseName"));
            Assert.Equal(9000, TagExpansionService.GetTagExpansionService().GetNetworkEndPoint("@Fleet:Backup").Port);
        }

        [Fact]
        public void MissingServicesAndProvidersThrowTheirOwnExceptions()
        {
            Exception ex = Assert.Throws<ServiceNotFoundException>(() => TimezoneService.GetTimezoneService("Nope"));
            Assert.Contains("Nope", ex.Message);
            // Asking for an existing service under the wrong interface throws a different
            // exception, one that names the interface.
            ex = Assert.Throws<ServiceInterfaceNotSupportedException>(() => TimezoneService.GetTimezoneService("StorageService"));
            Assert.Contains("ITimezoneService", ex.Message);
            // An empty list has no services, so the explicit list argument is used rather than
            // Instance.
            Assert.Throws<ServiceNotFoundException>(() => StorageService.GetStorageService(new ServicesList(), "StorageService"));
            Assert.Throws<ServiceInterfaceNotSupportedException>(() => StorageService.GetStorageService("TimezoneService"));

            IStorageService storage = StorageService.GetStorageService();
            ex = Assert.Throws<ServiceProviderNotFoundException>(() => storage.LoadXmlDocument("Nope", "a.xml"));
            Assert.Contains("Nope", ex.Message);
            ((IService)Service("StorageService")).AddProvider(new StaticTagProvider());
            // The tag provider added above goes by its type name, and using it for storage throws
            // because it is not an IStorageProvider.
            ex = Assert.Throws<ProviderInterfaceNotSupportedException>(() => storage.LoadXmlDocument("StaticTagProvider", "a.xml"));
            Assert.Contains("IStorageProvider", ex.Message);

            // Pointing the default at a missing provider makes calls that rely on the default
            // throw; the setting is then put back on the shared service.
            Service("TimezoneService").DefaultProvider = "Gone";
            Assert.Throws<ServiceProviderNotFoundException>(() => TimezoneService.GetTimezoneService().GetTimezones());
            Service("TimezoneService").DefaultProvider = "Xml";
        }

        [Fact]
        public void TagsGoToTheDefaultOrTheNamedProvider()
        {
            ITagExpansionService tags = TagExpansionService.GetTagExpansionService();
            StaticTagProvider staticTags = (StaticTagProvider)Service("TagExpansionService").GetProvider("Static");
            staticTags.AddTag("Depot", "North");
            staticTags.AddNetworkEndPoint("Dispatch", new NetworkEndPoint("127.0.0.1", 6000));

            // The configSections entry maps the tags section to StaticTagProvider, so GetSection
            // returns a provider filled from the String and NetworkEndPoint elements, with &amp;
            // read back as &.
            Config.Config config = new Config.Config(SettingsFiles.Write(
                "<configuration><configSections><section name='tags' type='MelbeMex.Sys.Services.TagExpansion.StaticTagProvider, MelbeMex.Sys' /></configSections>" +
                "<tags><String Name='Depot'>South &amp; West</String><NetworkEndPoint Name='Dispatch' IPAddress='localhost' Port='6001' /></tags></configuration>"));
            ((IService)Service("TagExpansionService")).AddProvider((StaticTagProvider)config.GetSection("tags"));

            // Plain names go to the default Static provider, while the @StaticTagProvider prefix
            // reaches the provider loaded from the file.
            Assert.Equal("North", tags.GetString("Depot"));
            Assert.Equal("South & West", tags.GetString("@StaticTagProvider:Depot"));
            Assert.Equal(6000, tags.GetNetworkEndPoint("Dispatch").Port);
            Assert.Equal("localhost", tags.GetNetworkEndPoint("@StaticTagProvider:Dispatch").Address);
            // An unknown tag gives null and an unknown provider prefix throws; adding the same tag
            // name twice is refused with ArgumentException.
            Assert.Null(tags.GetString("Unknown"));
            Assert.Throws<ProviderInterfaceNotSupportedException>(() => tags.GetString("@Nope:Depot"));
            Assert.Throws<ArgumentException>(() => staticTags.AddTag("Depot", "again"));
        }

        [Fact]
        public void DsnTagGivesTheConnectionStringFromTaxiConfig()
        {
            ITagExpansionService tags = TagExpansionService.GetTagExpansionService();
            // The expected string comes straight from TaxiConfig, so the tag must return exactly
            // what DSN returns.
            string expected = new TaxiConfig.Config().DSN("System");

            Assert.StartsWith("Data Source=127.0.0.1", expected);
            Assert.Equal(expected, tags.GetString("@Taxi:DSN.System"));
            // An unknown DSN name gives null, as does a DSN requested as an endpoint; a DSN tag
            // with no name after it throws ArgumentOutOfRangeException.
            Assert.Null(tags.GetString("@Taxi:DSN.Nope"));
            Assert.Null(tags.GetNetworkEndPoint("@Taxi:DSN.System"));
            Assert.Throws<ArgumentOutOfRangeException>(() => tags.GetString("@Taxi:DSN"));
            // A first part with no handler reaches no handler: null, not an exception.
            Assert.Null(tags.GetString("@Taxi:Other.System"));
            Assert.Null(tags.GetNetworkEndPoint("@Taxi:Other.System"));
        }

        [Fact]
        public void XmlTimezonesConvertInsideAndOutsideDaylightSaving()
        {
            ITimezoneService zones = TimezoneService.GetTimezoneService();

            // ToUtc and FromUtc accept a zone by name or by numeric ID, and the expected times
            // include each zone's offset on the given day, such as 11 hours in the first Melbourne
            // case.
            Assert.Equal(new DateTime(2026, 1, 10, 23, 0, 0), zones.ToUtc("Melbourne", new DateTime(2026, 1, 11, 10, 0, 0)));
            Assert.Equal(new DateTime(2026, 6, 11, 0, 0, 0), zones.ToUtc(1, new DateTime(2026, 6, 11, 10, 0, 0)));
            Assert.Equal(new DateTime(2026, 7, 1, 13, 0, 0), zones.FromUtc("London", new DateTime(2026, 7, 1, 12, 0, 0)));
            Assert.Equal(new DateTime(2026, 12, 1, 12, 0, 0), zones.FromUtc(4, new DateTime(2026, 12, 1, 12, 0, 0)));
            Assert.Equal(new DateTime(2026, 3, 1, 18, 0, 0), zones.ToUtc("Mexico City", new DateTime(2026, 3, 1, 12, 0, 0)));
            Assert.Equal(new[] { "Melbourne", "Brisbane", "Perth", "London", "Mexico City" }, zones.GetTimezones().Select(z => z.Name));
            Assert.Equal(2, zones.GetTimezoneByName("Melbourne").DaylightSavings.Count);

            // FileTimezones reads the same kind of data from the file named in its settings; an
            // unknown zone name or ID throws KeyNotFoundException.
            ITimezoneService fromFile = TimezoneService.GetTimezoneService("FileTimezones");
            Assert.Equal(new DateTime(2026, 1, 11, 2, 0, 0), fromFile.FromUtc("Perth", new DateTime(2026, 1, 10, 18, 0, 0)));
            Assert.Throws<KeyNotFoundException>(() => fromFile.ToUtc("Atlantis", DateTime.Now));
            Assert.Throws<KeyNotFoundException>(() => fromFile.GetTimezoneByID(99));
        }

        [Fact]
        public void FileStorageSavesAndLoadsStreamsDocumentsAndObjects()
        {
            IStorageProvider files = Files;
            // Names use forward slashes relative to BasePath, and missing folders such as trips
            // and objects are created on save.
            files.SaveStream("trips/today.bin", new MemoryStream(new byte[] { 1, 2, 3 }));
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<Fleet Size='12' />");
            files.SaveXmlDocument("fleet.xml", doc);
            files.SaveObject("objects/point.xml", new[] { "North", "South" });

            // LoadStream returns a MemoryStream here, which the cast relies on.
            Assert.Equal(new byte[] { 1, 2, 3 }, ((MemoryStream)files.LoadStream("trips/today.bin")).ToArray());
            Assert.Equal("12", StorageService.GetStorageService().LoadXmlDocument("Files", "fleet.xml").DocumentElement.GetAttribute("Size"));
            Assert.Equal(new[] { "North", "South" }, (string[])files.LoadObject("objects/point.xml", typeof(string[])));
            // Listing goes one level deep, so only fleet.xml matches at the top and
            // objects/point.xml does not.
            Assert.Equal(new[] { "fleet.xml" }, files.GetFileNames("", "*.xml"));
            // The names are sorted so the check does not depend on listing order.
            Assert.Equal(new[] { "objects", "trips" }, files.GetPathNames("", "*").OrderBy(n => n));
            Assert.True(files.FileExists("trips/today.bin"));
            Assert.True(files.PathExists("trips"));
        }

        [Fact]
        public void FileStorageImportsExportsAndDeletes()
        {
            IStorageProvider files = Files;
            string outside = Path.Combine(SettingsFiles.Folder(), "in.txt");
            File.WriteAllText(outside, "fare");

            // A third argument of true moves the file, so the outside copy disappears; false
            // copies it and leaves the stored file, and true on export removes the stored file.
            files.ImportFile("in/fare.txt", outside, true);
            Assert.False(File.Exists(outside));
            files.ExportFile("in/fare.txt", outside, false);
            Assert.Equal("fare", File.ReadAllText(outside));
            Assert.True(files.FileExists("in/fare.txt"));
            files.ExportFile("in/fare.txt", outside, true);
            Assert.False(files.FileExists("in/fare.txt"));

            files.SaveStream("full/a.bin", new MemoryStream(new byte[] { 1 }));
            // DeletePath with false refuses a folder that still holds a file and succeeds once the
            // folder is empty.
            Assert.Throws<DirectoryNotEmptyException>(() => files.DeletePath("full", false));
            files.DeleteFile("full/a.bin");
            files.DeletePath("full", false);
            files.DeletePath("in", true);
            Assert.False(files.PathExists("full") || files.PathExists("in"));
        }

        [Fact]
        public void FileStorageReportsWhatIsNotThere()
        {
            IStorageProvider files = Files;

            // The message for a missing file includes the provider name.
            Assert.Contains("Files", Assert.Throws<FileNotFoundException>(() => files.LoadStream("none.bin")).Message);
            Assert.Throws<FileNotFoundException>(() => files.LoadXmlDocument("none.xml"));
            Assert.Throws<FileNotFoundException>(() => StorageService.GetStorageService().LoadXmlDocument("Files", "none.xml"));
            Assert.Throws<FileNotFoundException>(() => files.LoadObject("none.xml", typeof(string[])));
            Assert.Throws<FileNotFoundException>(() => files.ImportFile("a.txt", Path.Combine(_folder, "none.txt"), false));
            Assert.Throws<FileNotFoundException>(() => files.ExportFile("none.txt", Path.Combine(_folder, "out.txt"), false));
            // A missing folder gives DirectoryNotFoundException rather than an empty list.
            Assert.Throws<DirectoryNotFoundException>(() => files.GetFileNames("none", "*"));
            Assert.Throws<DirectoryNotFoundException>(() => files.GetPathNames("none", "*"));
        }
    }
}
