// Stands in for Microsoft SQL Server, which can't be had here: a TDS listener on 127.0.0.1 over
// an in-memory SQLite database.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    /// <summary>
    /// A small SQL Server stand-in: listens on 127.0.0.1, speaks enough TDS for Mono's
    /// System.Data.SqlClient, and runs batches and stored procedures (single SELECTs) against an
    /// in-memory SQLite database loaded from .sql files.
    /// </summary>
    public class TdsServer : IDisposable
    {
        private readonly SqlEngine _engine = new SqlEngine();
        private readonly TcpListener _listener;
        private readonly Thread _acceptThread;
        private readonly List<TdsSession> _sessions = new List<TdsSession>();
        private volatile bool _stopped;

        /// <summary>
        /// Runs the .sql files (batches split on GO lines), then starts listening on 127.0.0.1.
        /// </summary>
        /// <param name="port">The TCP port; 0 picks a free one, see <see cref="Port"/>.</param>
        /// <param name="sqlFiles">Scripts to run first, in order.</param>
        /// <exception cref="System.IO.InvalidDataException">A batch of a script failed.</exception>
        public TdsServer(int port, params string[] sqlFiles)
        {
            try
            {
                foreach (string file in sqlFiles ?? new string[0])
                {
                    _engine.RunScript(file);
                }
                _listener = new TcpListener(IPAddress.Loopback, port);
                _listener.Start();
            }
            catch
            {
                _engine.Dispose();
                throw;
            }
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            _acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "TdsServer accept" };
            _acceptThread.Start();
        }

        /// <summary>
        /// The port the server listens on (the one bound when 0 was asked for).
        /// </summary>
        public int Port { get; private set; }

        /// <summary>
        /// Stops listening, closes every open connection and drops the database.
        /// </summary>
        public void Dispose()
        {
            if (_stopped)
            {
                return;
            }
            _stopped = true;
            _listener.Stop();
            _acceptThread.Join(5000);
            lock (_sessions)
            {
                foreach (TdsSession session in _sessions)
                {
                    session.Close();
                }
                _sessions.Clear();
            }
            _engine.Dispose();
        }

        private void AcceptLoop()
        {
            while (!_stopped)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    if (_stopped)
                    {
                        return;
                    }
                    continue;
                }
                client.NoDelay = true;
                TdsSession session = new TdsSession(client, _engine);
                lock (_sessions)
                {
                    if (_stopped)
                    {
                        client.Close();
                        return;
                    }
                    _sessions.Add(session);
                }
                Thread thread = new Thread(() =>
                {
                    session.Run();
                    lock (_sessions)
                    {
                        _sessions.Remove(session);
                    }
                });
                thread.IsBackground = true;
                thread.Name = "TdsServer session";
                thread.Start();
            }
        }
    }
}
