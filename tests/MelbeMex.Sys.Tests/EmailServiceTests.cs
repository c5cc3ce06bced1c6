/*
 * Exercises the email service against a real netDumbster SMTP server on loopback. FromSettings
 * configures the service by building a settings document and loading it into a ServicesList. Tests
 * send plain mail, file and stream attachments and bad input, then check what the server stored.
 * In the attachment test the server runs without a store, so a Tap proxy sits between client and
 * server and records the client's side of the SMTP exchange instead. The collection attribute
 * keeps these tests from running alongside ServicesTests, which also fills ServicesList.Instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using MelbeMex.Sys.Config;
using MelbeMex.Sys.Services;
using MelbeMex.Sys.Services.Email;
using netDumbster.smtp;
using Xunit;

namespace MelbeMex.Sys.Tests
{
    [Collection("ServicesList")]
    public class EmailServiceTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own instance and folder, and Dispose removes the folder with its
        /// contents.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "EmailServiceTests-" + Guid.NewGuid().ToString("N"));

        public EmailServiceTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// A real SMTP server on a fresh port, listening on loopback only.
        /// </summary>
        private static SimpleSmtpServer StartServer(bool store)
        {
            // Binding port 0 lets the OS choose a free port; the probe is stopped straight away so
            // the SMTP server can bind that same port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return Configuration.Configure().WithAddress(IPAddress.Loopback).WithPort(port)
                .EnableMessageStore(store).DoNotReuseAddress().Build();
        }

        /// <summary>
        /// Writes a settings file naming 127.0.0.1:port as the server (no server when port is 0)
        /// and fills the list from it.
        /// </summary>
        private IEmailService FromSettings(ServicesList list, int port)
        {
            // Port 0 leaves SMTPServer and SMTPPort out entirely, which is how the missing-server
            // case is built; Initialise reads the Services section and the service is then fetched
            // by its key.
            ConfigurationSettings settings = SettingsFiles.Load(
                "<configurations><configuration><section key=\"Services\"><section key=\"EmailService\">" +
                "<add key=\"type\" value=\"MelbeMex.Sys.Services.Email.EmailService\" />" +
                (port == 0 ? "" : "<add key=\"SMTPServer\" value=\"127.0.0.1\" /><add key=\"SMTPPort\" value=\"" + port + "\" />") +
                "</section></section></configuration></configurations>");
            list.Initialise(settings.GetConfigSection("Services"));
            return EmailService.GetEmailService(list, "EmailService");
        }

        [Fact]
        public void ConfiguredServiceSendsMessageTheServerReceives()
        {
            using (SimpleSmtpServer server = StartServer(true))
            {
                // Filling ServicesList.Instance is what lets the argument-free GetEmailService
                // below find the service.
                FromSettings(ServicesList.Instance, server.Configuration.Port);

                EmailService.GetEmailService().SendEmail("driver@fleet.example.com", "dispatch@melbemex.example.com",
                    "Job 12", "Pick up at the depot");

                SmtpMessage received = Assert.Single(server.ReceivedEmail);
                Assert.Equal("Job 12", received.Subject);
                Assert.Equal("Pick up at the depot", received.MessageParts[0].BodyData.Trim());
                Assert.Equal("dispatch@melbemex.example.com", received.FromAddress.Address);
                Assert.Equal("driver@fleet.example.com", Assert.Single(received.ToAddresses).Address);
            }
        }

        [Fact]
        public void FileAndStreamAttachmentsArrive()
        {
            string file = Path.Combine(_folder, "report.txt");
            File.WriteAllText(file, "file content");
            // netDumbster 3.1.1 cannot store a message with attachments under Mono (it reads
            // AttachmentBase.ContentId, which Mono leaves null), so the server runs without its
            // store and the test reads what reached it through a loopback tap.
            using (SimpleSmtpServer server = StartServer(false))
            using (Tap tap = new Tap(server.Configuration.Port))
            using (MemoryStream stream = new MemoryStream(Encoding.ASCII.GetBytes("stream content")))
            {
                // The service is pointed at the tap's port rather than the server's, so every byte
                // the client sends passes through the recorder.
                IEmailService service = FromSettings(new ServicesList(), tap.Port);

                service.SendEmail("a@example.com", "b@example.com", "file", "body", new List<string> { file });
                // The stream overload takes the stream, the attachment's file name and its content
                // type, which reappear in the message headers checked below.
                service.SendEmail("a@example.com", "b@example.com", "stream", "body", stream, "data.csv", "text/csv");

                string data = tap.Data;
                // Attachment contents are checked as their base64 text, and the content-type
                // header is matched without regard to case.
                Assert.Contains("filename=report.txt", data);
                Assert.Contains(Convert.ToBase64String(Encoding.ASCII.GetBytes("file content")), data);
                Assert.Contains("content-type: text/csv; name=data.csv", data, StringComparison.OrdinalIgnoreCase);
                Assert.Contains(Convert.ToBase64String(Encoding.ASCII.GetBytes("stream content")), data);
                // The attached file is closed once the mail has gone.
                File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
            }
        }

        /// <summary>
        /// Passes connections on to the server, recording what the client sends (until stopped).
        /// </summary>
        private sealed class Tap : IDisposable
        {
            /// <summary>
            /// Bound to port 0 so the OS picks the port; Port exposes that port for the email
            /// service to connect to.
            /// </summary>
            private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            /// <summary>
            /// Shared by the pump tasks and the Data getter, and always accessed under a lock on
            /// itself.
            /// </summary>
            private readonly StringBuilder _data = new StringBuilder();
            public readonly int Port;

            public Tap(int serverPort)
            {
                _listener.Start();
                Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
                // One background task accepts connections; for each one it dials the real server
                // and starts two pumps, one per direction, and only the client-to-server pump
                // records. The loop ends when Dispose stops the listener and AcceptTcpClient
                // throws, which the empty catch swallows.
                Task.Run(() =>
                {
                    try
                    {
                        while (true)
                        {
                            TcpClient client = _listener.AcceptTcpClient();
                            TcpClient server = new TcpClient("127.0.0.1", serverPort);
                            Task.Run(() => Pump(server, client, null));
                            Task.Run(() => Pump(client, server, _data));
                        }
                    }
                    catch (Exception)
                    {
                    }
                });
            }

            public string Data
            {
                // Returns a snapshot of whatever has been recorded so far.
                get { lock (_data) return _data.ToString(); }
            }

            private static void Pump(TcpClient from, TcpClient to, StringBuilder record)
            {
                byte[] buffer = new byte[8192];
                try
                {
                    int read;
                    while ((read = from.GetStream().Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // Recording before forwarding means any byte the server has already seen
                        // is in _data by the time the client's send returns.
                        if (record != null) lock (record) record.Append(Encoding.ASCII.GetString(buffer, 0, read));
                        to.GetStream().Write(buffer, 0, read);
                    }
                }
                catch (Exception)
                {
                }
                // Whichever side finishes first, both connections get closed, which also ends the
                // pump running in the other direction.
                from.Close();
                to.Close();
            }

            public void Dispose()
            {
                // Stopping the listener ends the accept loop; pumps that are already running stop
                // when their connections close.
                _listener.Stop();
            }
        }

        [Fact]
        public void MissingAttachmentServerOrAddressThrowsItsOwnMessage()
        {
            string file = Path.Combine(_folder, "present.txt");
            File.WriteAllText(file, "x");
            string missing = Path.Combine(_folder, "missing.txt");
            using (SimpleSmtpServer server = StartServer(true))
            {
                IEmailService service = FromSettings(new ServicesList(), server.Configuration.Port);

                // One missing file stops the whole message, even after a file that exists.
                Assert.Equal("Can't find attachment " + missing, Assert.Throws<Exception>(() =>
                    service.SendEmail("a@example.com", "b@example.com", "s", "m", new List<string> { file, missing })).Message);
                // Opening the file with FileShare.None would fail if the failed send had left the
                // existing attachment open.
                File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
                // Empty, malformed and null addresses each give their own message; a domain with
                // no dot counts as malformed.
                AssertThrows("emailTo address has not been defined", service, "", "b@example.com");
                AssertThrows("emailTo address is invalid", service, "not-an-address", "b@example.com");
                AssertThrows("emailFrom has not been defined", service, "a@example.com", null);
                AssertThrows("emailFrom address is invalid", service, "a@example.com", "b@example");
                // None of the failed sends reached the server.
                Assert.Equal(0, server.ReceivedEmailCount);
            }

            // The server is checked first, so it is reported even when the addresses are bad too.
            AssertThrows("SMTP Server has not been defined", FromSettings(new ServicesList(), 0), "", "");
        }

        private static void AssertThrows(string message, IEmailService service, string to, string from)
        {
            // Assert.Throws needs exactly Exception, not a subtype; only the addresses vary from
            // call to call.
            Assert.Equal(message, Assert.Throws<Exception>(() => service.SendEmail(to, from, "s", "m")).Message);
        }

        [Fact]
        public void IsEmailAddressTellsGoodFromBadAddresses()
        {
            IEmailService service = new EmailService();
            // A bracketed IP literal and a plus sign in the local part are both accepted.
            foreach (string good in new[] { "a@b.com", "first.last-x_1@mail.example.co.uk", "user@[127.0.0.1]", "rider+jobs@taxi.melbourne" })
            {
                Assert.True(service.IsEmailAddress(good), good);
            }
            // Null, empty and blank input are rejected without throwing, as are a missing @, a
            // dotless domain, a space, a one-letter final label and a doubled @.
            foreach (string bad in new[] { null, "", "   ", "no-at.example.com", "a@b", "a b@example.com", "a@b.c", "a@@b.com" })
            {
                Assert.False(service.IsEmailAddress(bad), bad);
            }
        }
    }
}
