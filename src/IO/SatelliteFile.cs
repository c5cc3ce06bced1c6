using System.IO;

namespace MelbeMex.Sys.IO
{
    /// <summary>
    /// Resolves the names of files that sit beside the application.
    /// </summary>
    public class SatelliteFile
    {
        private SatelliteFile()
        {
        }

        /// <summary>
        /// A rooted name is returned as it is; a relative one is taken from the application's
        /// base directory.
        /// </summary>
        public static string ResolveFileName(string fileName)
        {
            if (Path.IsPathRooted(fileName))
            {
                return fileName;
            }
            return Path.Combine(Win32.GetBaseDirectory(), fileName);
        }
    }
}
