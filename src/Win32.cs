using System;
using System.IO;

namespace MelbeMex.Sys
{
    /// <summary>
    /// Managed versions of the system calls the library needs.
    /// </summary>
    public class Win32
    {
        private Win32()
        {
        }

        /// <summary>
        /// Milliseconds since the system started, wrapping as Environment.TickCount does.
        /// </summary>
        public static int GetTickCount()
        {
            return Environment.TickCount;
        }

        /// <summary>
        /// The application base folder, ending in a directory separator.
        /// </summary>
        public static string GetBaseDirectory()
        {
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            if (!baseDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseDirectory += Path.DirectorySeparatorChar;
            }
            return baseDirectory;
        }
    }
}
