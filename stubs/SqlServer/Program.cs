// Stands in for Microsoft SQL Server, which can't be had here: starts the TDS stand-in by hand.
using System;
using System.Globalization;
using System.Threading;

namespace SqlServerStandIn
{
    /// <summary>
    /// Command line: SqlServer.exe &lt;port&gt; [file.sql ...]; runs until Enter or killed.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Starts a <see cref="TdsServer"/> on the given port (0 for any free one) with the given
        /// scripts and waits.
        /// </summary>
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], NumberStyles.None, CultureInfo.InvariantCulture, out port))
            {
                Console.Error.WriteLine("usage: SqlServer.exe <port> [file.sql ...]");
                return 2;
            }
            string[] files = new string[args.Length - 1];
            Array.Copy(args, 1, files, 0, files.Length);
            using (TdsServer server = new TdsServer(port, files))
            {
                Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:{0}", server.Port);
                if (Console.ReadLine() == null)
                {
                    // No console to wait on (e.g. started in the background): run until killed.
                    Thread.Sleep(Timeout.Infinite);
                }
            }
            return 0;
        }
    }
}
