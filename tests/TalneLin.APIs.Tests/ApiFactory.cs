/*
 * Hosts the API in memory for the tests. Its configuration points at a SQLite file in a temporary
 * folder and at a local SMTP server that starts with the factory, and it gives test classes a
 * client and helpers. Classes marked [Collection("api")] share one factory, database and mail
 * folder. The assembly attribute runs tests one at a time, which the shared mail folder and the
 * process-wide mailbox variable depend on.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using MimeKit;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TalneLin.APIs.Tests
{
    /// <summary>
    /// The program as Program and Startup join it, on a SQLite file of its own, sending mail to an
    /// SMTP stand-in that saves it under MailFolder.
    /// </summary>
    public class ApiFactory : WebApplicationFactory<Program>
    {
        /// <summary>
        /// A new temporary folder per factory holds the database, the saved mail and the mailbox
        /// file. Dispose deletes it.
        /// </summary>
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "talnelin-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Field initializers run before the constructor, so the port is fixed before both the SMTP
        /// server and the configuration read it.
        /// </summary>
        private readonly int _smtpPort = FreePort();
        private readonly CancellationTokenSource _smtpStop = new CancellationTokenSource();
        private readonly Task _smtp;

        public ApiFactory()
        {
            Directory.CreateDirectory(Folder);
            // Not awaited: the task runs until Dispose cancels the token. RunAsync creates
            // MailFolder itself.
            _smtp = SmtpStandIn.Server.RunAsync(_smtpPort, "tester", "tester-password", MailFolder, _smtpStop.Token);
        }

        public string MailFolder => Path.Combine(Folder, "mail");

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            // Points the app at SQLite in the temporary folder and at the local SMTP server, with
            // the same user and password RunAsync was given.
            builder.ConfigureAppConfiguration((context, config) => config.AddInMemoryCollection(new Dictionary<string, string>
            {
                ["DBProvider"] = "Sqlite",
                ["ConnectionStrings:DBConnection"] = $"Data Source={Path.Combine(Folder, "test.db")}",
                ["SmtpConfig:SmtpServer"] = "localhost",
                ["SmtpConfig:Port"] = _smtpPort.ToString(),
                ["SmtpConfig:UserName"] = "tester",
                ["SmtpConfig:Password"] = "tester-password",
                ["SmtpConfig:SenderEmail"] = "noreply@talnelin.test"
            }));
        }

        protected override void Dispose(bool disposing)
        {
            // The host is disposed before the folder it uses is deleted.
            base.Dispose(disposing);
            // The check keeps the cleanup from running twice. RunAsync swallows the cancellation
            // and removes its certificate from the root store in its finally block, so Wait
            // returns normally once that is done.
            if (!_smtpStop.IsCancellationRequested)
            {
                _smtpStop.Cancel();
                _smtp.Wait();
                Directory.Delete(Folder, true);
            }
        }

        private static int FreePort()
        {
            // Port 0 lets the OS pick a free loopback port, which is released at once so the SMTP
            // server can bind to it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>
    /// Ties the name "api" used in [Collection] to one shared ApiFactory.
    /// </summary>
    [CollectionDefinition("api")]
    public class ApiCollection : ICollectionFixture<ApiFactory>
    {
    }

    public abstract class ApiTest
    {
        protected readonly ApiFactory Factory;
        protected readonly HttpClient Client;

        protected ApiTest(ApiFactory factory)
        {
            Factory = factory;
            // Each test class instance gets its own client, and all of them reach the same
            // in-memory server.
            Client = factory.CreateClient();
        }

        protected Task<HttpResponseMessage> Post(string path, object body) => Client.PostAsJsonAsync(path, body);

        /// <summary>
        /// Returns the body text whatever the status code is.
        /// </summary>
        protected async Task<string> PostText(string path, object body) => await (await Post(path, body)).Content.ReadAsStringAsync();

        /// <summary>
        /// The one mail delivered to the address; the endpoints return once the stand-in has saved it.
        /// </summary>
        protected MimeMessage DeliveredTo(string address) => Assert.Single(Directory.GetFiles(Factory.MailFolder, "*.eml")
            .Select(f => MimeMessage.Load(f)), m => m.To.Mailboxes.Any(x => x.Address == address));
    }
}
