/*
 * Checks two settings mechanisms. The first is an app-config-style document whose configSections
 * map each section name to the type that builds it, read through Config by slash-separated path.
 * The second is a layered settings format that combines a base configuration, environment
 * overrides, platform filters, nested keyed sections and wildcard includes. The loader is tested
 * on its own, building objects from elements by their type attribute. Tests also cover error
 * messages, fallback defaults, merging, the pushed config stack and signature checking.
 */
using System;
using System.IO;
using System.Xml;
using MelbeMex.Sys.Comms;
using MelbeMex.Sys.Config;
using MelbeMex.Sys.Services.Storage;
using MelbeMex.Sys.Services.TagExpansion;
using Xunit;

namespace MelbeMex.Sys.Tests
{
    public class ConfigTests
    {
        /// <summary>
        /// Three kinds of handler appear here. A typed handler creates the class named in the
        /// element's type attribute. The XML handler hands back the raw node. A provider type named
        /// directly as the section type builds itself from the element. Fleet is added and then
        /// removed, so it must end up absent. BufferUpperLimit comes from a child element, not an
        /// attribute.
        /// </summary>
        private const string AppConfig = @"<configuration>
  <configSections>
    <section name='comms' type='MelbeMex.Sys.Config.TypedConfigSectionHandler, MelbeMex.Sys' />
    <section name='raw' type='MelbeMex.Sys.Config.XmlConfigSectionHandler, MelbeMex.Sys' />
    <section name='tags' type='MelbeMex.Sys.Services.TagExpansion.StaticTagProvider, MelbeMex.Sys' />
    <sectionGroup name='model'>
      <section name='files' type='MelbeMex.Sys.Services.Storage.FileSystemStorageProvider, MelbeMex.Sys' />
      <section name='link' type='MelbeMex.Sys.Config.TypedConfigSectionHandler, MelbeMex.Sys' />
    </sectionGroup>
  </configSections>
  <appSettings>
    <add key='Depot' value='North' />
    <add key='Fleet' value='12' />
    <remove key='Fleet' />
  </appSettings>
  <comms type='MelbeMex.Sys.Comms.CommsConfig' bindIP='127.0.0.1' targetIP='localhost' port='5001' />
  <raw><item>1</item></raw>
  <tags>
    <String Name='depot'>North &amp; South</String>
    <NetworkEndPoint Name='dispatch' IPAddress='127.0.0.1' Port='6000' />
  </tags>
  <model>
    <files BasePath='/var/taxi' BufferLowerLimit='4096'><BufferUpperLimit>8192</BufferUpperLimit></files>
    <link type='MelbeMex.Sys.Comms.CommsConfig' bindIP='127.0.0.1' targetIP='localhost' port='5002' />
  </model>
</configuration>";

        private static Config.Config LoadConfig()
        {
            return new Config.Config(SettingsFiles.Write(AppConfig));
        }

        [Fact]
        public void ConfigBuildsEachSectionTheWayItsTypeAsks()
        {
            Config.Config config = LoadConfig();

            CommsConfig comms = (CommsConfig)config.GetSection("comms");
            // The port attribute text becomes the integer 5001 in PortNumber.
            Assert.Equal(new object[] { "127.0.0.1", "localhost", 5001 }, new object[] { comms.BindIP, comms.TargetIP, comms.PortNumber });

            XmlNode raw = (XmlNode)config.GetSection("raw");
            Assert.Equal("1", raw.SelectSingleNode("item").InnerText);

            StaticTagProvider tags = (StaticTagProvider)config.GetSection("tags");
            Assert.Equal("North & South", tags.GetString("depot"));
            Assert.Equal(6000, tags.GetNetworkEndPoint("dispatch").Port);

            FileSystemStorageProvider files = (FileSystemStorageProvider)config.GetSection("model/files");
            // "model/files" reaches a section inside a sectionGroup. Both the attribute value
            // (4096) and the child element value (8192) land as integers.
            Assert.Equal(new object[] { "/var/taxi", 4096, 8192 }, new object[] { files.BasePath, files.BufferLowerLimit, files.BufferUpperLimit });

            // Names come back in the order they are declared in the group.
            Assert.Equal(new[] { "files", "link" }, config.GetSectionNames("model"));
            Assert.Equal("North", config.AppSettings["Depot"]);
            Assert.Null(config.AppSettings["Fleet"]);
        }

        [Fact]
        public void ConfigurationManagerIsTheTopOfThePushedStack()
        {
            Config.Config config = LoadConfig();
            // ConfigurationManager returns the most recently pushed config. Popping it in finally
            // keeps this config from leaking into other tests, and Pop returns the instance it
            // removes.
            Config.Config.Push(config);
            try
            {
                Assert.Same(config, Config.Config.ConfigurationManager);
            }
            finally
            {
                Assert.Same(config, Config.Config.Pop());
            }
        }

        [Fact]
        public void ConfigRejectsUnknownPathsAndTypes()
        {
            Config.Config config = new Config.Config(SettingsFiles.Write(
                "<configuration><configSections><section name='bad' type='No.Such.Type' /></configSections></configuration>"));

            // Assert.Throws matches the exact type, so GetSection throws a plain Exception, and
            // these tests depend on the exact message text.
            Exception missing = Assert.Throws<Exception>(() => config.GetSection("nothing"));
            Assert.Equal("Path not found - Path : nothing; Section : nothing;", missing.Message);
            Exception badType = Assert.Throws<Exception>(() => config.GetSection("bad"));
            Assert.Equal("The Type 'No.Such.Type' not available for path bad", badType.Message);
        }

        [Fact]
        public void LoaderConfiguresByWhatTheTypeImplements()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<root>" +
                "<a type='MelbeMex.Sys.Comms.CommsConfig' bindIP='127.0.0.1' targetIP='localhost' port='7000' />" +
                "<b type='MelbeMex.Sys.Config.KeyedList'><add key='k' value='v' /></b>" +
                "<c type='MelbeMex.Sys.Services.Storage.FileSystemStorageProvider' BufferLowerLimit='1024' Unknown='x'>" +
                "<BasePath>/srv</BasePath><Nested><BasePath>/ignored</BasePath></Nested></c></root>");
            // Element a is filled from its attributes. Element b becomes a KeyedList of its add
            // children. For element c, BasePath comes only from its direct child, not from the one
            // nested under Nested. The unknown attribute is ignored rather than failing the load.
            Loader.Loader loader = new Loader.Loader();

            CommsConfig comms = (CommsConfig)loader.Create(null, doc.SelectSingleNode("root/a"));
            Assert.Equal(new object[] { "127.0.0.1", "localhost", 7000 }, new object[] { comms.BindIP, comms.TargetIP, comms.PortNumber });
            Assert.Equal("v", ((KeyedList)loader.Create(null, doc.SelectSingleNode("root/b")))["k"]);
            FileSystemStorageProvider files = (FileSystemStorageProvider)loader.Create(null, doc.SelectSingleNode("root/c"));
            Assert.Equal("/srv", files.BasePath);
            Assert.Equal(1024, files.BufferLowerLimit);
        }

        /// <summary>
        /// The {0} in the include is filled with a wildcard path. Settings under environment and
        /// platform attributes apply only when they match the values passed to the load.
        /// </summary>
        private const string Layered = @"<configurations versionMajor='1' versionMinor='0' name='main'>
  <configuration>
    <add key='Depot' value='North' />
    <add key='Fleet' value='12' />
    <add key='Bad' value='twelve' />
    <add key='Live' value='true' />
    <add key='Gone' value='soon' />
    <add key='type' value='MelbeMex.Sys.Services.Storage.FileSystemStorageProvider' />
    <add key='Log' value='logs/taxi.log' />
    <section key='Zones'>
      <section key='B'><add key='n' value='1' /></section>
      <section key='A'><add key='n' value='2' /></section>
    </section>
    <filter platform='linux'><add key='Shell' value='bash' /></filter>
    <filter platform='windows'><add key='Shell' value='cmd' /></filter>
  </configuration>
  <configuration environment='test'><remove key='Gone' /><add key='Depot' value='Test' /></configuration>
  <configuration environment='live'><add key='Depot' value='Live' /></configuration>
  <includes><include value='{0}' /></includes>
</configurations>";

        /// <summary>
        /// Both include files set Rate. The expected "high" and VersionMinor 2 both come from
        /// inc-a.xml.
        /// </summary>
        private static ConfigurationSettings LoadLayered(string environment, string platform)
        {
            string folder = SettingsFiles.Folder();
            File.WriteAllText(Path.Combine(folder, "inc-a.xml"),
                "<configurations versionMajor='1' versionMinor='2'><configuration><add key='Rate' value='high' /></configuration></configurations>");
            File.WriteAllText(Path.Combine(folder, "inc-b.xml"),
                "<configurations versionMajor='1' versionMinor='1'><configuration><add key='Rate' value='low' /></configuration></configurations>");
            return SettingsFiles.Load(string.Format(Layered, Path.Combine(folder, "inc-*.xml")), environment, platform);
        }

        [Fact]
        public void LayeredSettingsGiveValuesSectionsAndInstances()
        {
            ConfigurationSettings settings = LoadLayered("test", "linux");

            // The test environment overrides Depot and removes Gone. The typed indexer parses "12"
            // as an integer and "true" as a bool. The linux filter supplies Shell.
            Assert.Equal("Test", settings["Depot", "none"]);
            Assert.Equal(12, settings["Fleet", 0]);
            Assert.True(settings["Live", false]);
            Assert.Equal("none", settings["Gone", "none"]);
            Assert.Equal("bash", settings["Shell", "none"]);
            Assert.Equal("high", settings["Rate", "none"]);
            Assert.Equal(2, settings.VersionMinor);
            // Subsections keep their declared order, B before A, rather than being sorted.
            Assert.Equal(new[] { "B", "A" }, Array.ConvertAll(settings.GetConfigSection("Zones").GetSections(), s => s.Key));
            // With the second argument true, the lowercase "zones" still finds the section named
            // "Zones".
            Assert.Equal("2", settings.GetConfigSection("zones", true).GetConfigSection("A")["n", "0"]);
            // CreateInstance treats the key's value as a type name and creates an object of that
            // type.
            Assert.IsType<FileSystemStorageProvider>(settings.CreateInstance("type"));
            // A relative file name is combined with the application's base directory.
            Assert.Equal(Path.Combine(Win32.GetBaseDirectory(), "logs/taxi.log"), settings.GetFileName("Log", null));

            XmlDocument merged = new XmlDocument();
            merged.LoadXml("<configurations><configuration><add key='Meter' value='on' /></configuration>" +
                "<configuration environment='live'><add key='Depot' value='Merged' /></configuration></configurations>");
            // A merged base configuration adds Meter. The merged "live" block is skipped because
            // these settings were loaded for "test", so Depot stays "Test".
            settings.Merge(merged.DocumentElement);
            Assert.Equal("on", settings["Meter", "none"]);
            Assert.Equal("Test", settings["Depot", "none"]);
        }

        [Fact]
        public void LayeredSettingsFallBackToDefaults()
        {
            // Loading for "live" keeps Gone, since only the test environment removes it. With no
            // platform given, Shell resolves from the windows filter.
            ConfigurationSettings settings = LoadLayered("live", null);

            Assert.Equal("Live", settings["Depot", "none"]);
            Assert.Equal("soon", settings["Gone", "none"]);
            // Values that fail to parse as the default's type, "twelve" as an integer and "Live"
            // as a bool, return the default instead of throwing.
            Assert.Equal(7, settings["Bad", 7]);
            Assert.False(settings["Depot", false]);
            Assert.Equal("cmd", settings["Shell", "none"]);
            Assert.Null(settings.CreateInstance("Missing"));
            Assert.Same(ConfigurationSection.EmptyConfigurationSection, settings.GetConfigSection("Missing"));
            // A missing key gives null and a missing section gives the shared empty section. A
            // value that is not a type name, though, fails with NullReferenceException.
            Assert.Throws<NullReferenceException>(() => settings.CreateInstance("Depot"));
            Assert.Empty(SettingsFiles.Load("<configurations />").GetStrings());
            // An empty document and a file that does not exist both give empty settings rather
            // than an error.
            Assert.Empty(new ConfigurationSettings("no-such-settings.xml", null, null).GetStrings());
        }

        [Fact]
        public void GetForTypeReadsTheTypesSectionOfTheFirstSettings()
        {
            Assert.Same(SettingsFiles.First, ConfigurationSettings.Singleton);
            // GetForType accepts either an instance or a Type. A type with no section gives empty
            // settings.
            Assert.Equal(4000, ConfigurationSettings.GetForType(new CommsConfig())["port", 0]);
            Assert.Empty(ConfigurationSettings.GetForType(typeof(KeyedList)).GetStrings());
        }

        [Fact]
        public void SectionWithWrongSignatureIsNotSecure()
        {
            // The MD5 value is 256 'a' characters and does not match, so IsSecure is false, yet
            // the section's values are still readable.
            ConfigurationSettings settings = SettingsFiles.Load(
                "<configurations><configuration mtd_secure='MD5' MD5='" + new string('a', 256) + "'>" +
                "<add key='Depot' value='North' /></configuration></configurations>");

            Assert.False(settings.IsSecure);
            Assert.Equal("North", settings["Depot", "none"]);
        }
    }
}
