/*
 * Checks for exactly two arguments, then builds the settings from settings.xml and fills the
 * shared services list from its Services section. It parses the local time, converts it to UTC
 * through the timezone service, and prints the System DSN through tag expansion.
 */
using System;
using System.Globalization;
using MelbeMex.Sys.Config;
using MelbeMex.Sys.Services;
using MelbeMex.Sys.Services.TagExpansion;
using MelbeMex.Sys.Services.Timezone;

namespace MelbeMex.Sys.Example
{
    /// <summary>
    /// Converts a local time in a named zone to UTC through the services built from settings.xml,
    /// and shows the System DSN from TaxiConfig.xml.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: Example <zone> \"yyyy-MM-dd HH:mm:ss\"");
                // Exit code 2 marks wrong usage, while 1 is used for any failure caught below.
                return 2;
            }
            try
            {
                ConfigurationSettings settings = new ConfigurationSettings("settings.xml", null, null);
                // Services are registered here, so this must run before the service lookups below
                // have anything to find.
                ServicesList.Instance.Initialise(settings.GetConfigSection("Services"));

                // The text must match this exact pattern, including seconds; any other shape
                // throws FormatException, which the catch turns into exit code 1.
                DateTime local = DateTime.ParseExact(args[1], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                DateTime utc = TimezoneService.GetTimezoneService().ToUtc(args[0], local);
                Console.WriteLine("{0} in {1} is {2} UTC", args[1], args[0], utc.ToString("yyyy-MM-dd HH:mm:ss"));
                Console.WriteLine("System DSN: {0}", TagExpansionService.GetTagExpansionService().GetString("DSN.System"));
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }
    }
}
