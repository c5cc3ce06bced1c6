using System;
using System.IO;
using MelbeMex.Sys.Config;
using Xunit;

namespace MelbeMex.Sys.Tests
{
    /// <summary>
    /// Writes the settings files the tests read. The first ConfigurationSettings made in a process
    /// is the one GetForType reads, so this class makes it, with a Types section, before any test
    /// makes its own.
    /// </summary>
    internal static class SettingsFiles
    {
        public static readonly ConfigurationSettings First;

        static SettingsFiles()
        {
            First = new ConfigurationSettings(Write(
                "<configurations><configuration><section key='Types'>" +
                "<section key='MelbeMex.Sys.Comms.CommsConfig'><add key='port' value='4000' /></section>" +
                "</section></configuration></configurations>"), null, null);
        }

        public static string Folder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "MelbeMexTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string Write(string xml)
        {
            string file = Path.Combine(Folder(), "settings.xml");
            File.WriteAllText(file, xml);
            return file;
        }

        public static ConfigurationSettings Load(string xml, string environment = null, string platform = null)
        {
            return new ConfigurationSettings(Write(xml), environment, platform);
        }
    }

    /// <summary>
    /// Tests that build services into the process-wide ServicesList run one at a time.
    /// </summary>
    [CollectionDefinition("ServicesList")]
    public class ServicesListCollection
    {
    }
}
