// SMTP stand-in for the mail server that EmailSender sends through, built on the SmtpServer
// package. It listens on a localhost port with implicit TLS, requires AUTH with the user and
// password it is given, and saves each message as an .eml file in the folder it is given. Its
// certificate is a self-signed certificate for localhost made at start and trusted for the current
// user (its public part is added to the CurrentUser Root store) until it stops. Its subject is its
// own, so a system certificate named CN=localhost (Debian's snakeoil) is not taken for its issuer.
//   dotnet run --project stubs/SmtpStandIn -- <port> <user> <password> <folder>
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.Protocol;
using SmtpServer.Storage;
using System;
using System.Buffers;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace SmtpStandIn
{
    public static class Server
    {
        public static async Task Main(string[] args)
        {
            using var stop = new CancellationTokenSource();
            Action<PosixSignalContext> onSignal = context =>
            {
                context.Cancel = true;
                stop.Cancel();
            };
            using var sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, onSignal);
            using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, onSignal);
            Console.WriteLine($"SMTP stand-in on localhost:{args[0]}, saving mail to {Path.GetFullPath(args[3])}");
            await RunAsync(int.Parse(args[0]), args[1], args[2], args[3], stop.Token);
        }

        public static async Task RunAsync(int port, string user, string password, string folder, CancellationToken cancellationToken)
        {
            Directory.CreateDirectory(folder);
            using var certificate = CreateCertificate();
            using var publicPart = X509CertificateLoader.LoadCertificate(certificate.RawData);
            using var root = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            root.Open(OpenFlags.ReadWrite);
            root.Add(publicPart);
            try
            {
                var options = new SmtpServerOptionsBuilder()
                    .ServerName("localhost")
                    .Endpoint(endpoint => endpoint
                        .Port(port)
                        .IsSecure(true)
                        .Certificate(certificate)
                        .AuthenticationRequired(true))
                    .Build();
                var services = new SmtpServer.ComponentModel.ServiceProvider();
                services.Add(new FolderMessageStore(folder));
                services.Add(new UserAuthenticator(user, password));
                await new SmtpServer.SmtpServer(options, services).StartAsync(cancellationToken);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                root.Remove(publicPart);
            }
        }

        private static X509Certificate2 CreateCertificate()
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=SMTP stand-in", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName("localhost");
            request.CertificateExtensions.Add(names.Build());
            using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
        }

        private class UserAuthenticator : IUserAuthenticator
        {
            private readonly string _user;
            private readonly string _password;

            public UserAuthenticator(string user, string password)
            {
                _user = user;
                _password = password;
            }

            public Task<bool> AuthenticateAsync(ISessionContext context, string user, string password, CancellationToken cancellationToken)
            {
                return Task.FromResult(user == _user && password == _password);
            }
        }

        private class FolderMessageStore : IMessageStore
        {
            private readonly string _folder;

            public FolderMessageStore(string folder)
            {
                _folder = folder;
            }

            public async Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
            {
                var path = Path.Combine(_folder, $"{DateTime.UtcNow:yyyyMMdd-HHmmss}-{Guid.NewGuid():N}.eml");
                // Written under another name first, so a reader never sees half a message.
                await File.WriteAllBytesAsync(path + ".part", buffer.ToArray(), cancellationToken);
                File.Move(path + ".part", path);
                return SmtpResponse.Ok;
            }
        }
    }
}
