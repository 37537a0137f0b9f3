/*
 * Sends HTML email over SMTP using settings bound from configuration. SendEmailAsync first builds
 * a MIME message from a Message. The sender is the configured address, and the HTML body is the
 * caller's text followed by an inline SVG logo. It then opens a new SMTP connection for this one
 * send, authenticates and delivers. Any failure during connect, login or send is written to a file
 * under a Logs folder beside the assembly, then rethrown as InvalidOperationException.
 */
using TalneLin.APIs.Configurations;
using Microsoft.Extensions.Options;
using MimeKit;
using MailKit.Net.Smtp;
using MailKit.Security;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Reflection;

namespace TalneLin.APIs.Services
{
    public class EmailSender : IEmailSender
    {
        /// <summary>
        /// Read once at construction; Startup registers this class as a singleton, so these SMTP
        /// settings stay fixed for the life of the process.
        /// </summary>
        private readonly SmtpConfig _smtpConfig;
        public EmailSender(IOptions<SmtpConfig> smtpConfig)
        {
            _smtpConfig = smtpConfig.Value;
        }

        //Async function as a controller to call CreateEmailMessage and SendAsync
        public async Task SendEmailAsync(Message message)
        {
            // The message is fully built before any connection is attempted; only the send step
            // awaits network I/O.
            var mailMessage = CreateEmailMessage(message);
            await SendAsync(mailMessage);
        }

        // Function to create email body as HTML
        private MimeMessage CreateEmailMessage(Message message)
        {
            var svgLogo = GetLogo();
            var emailMessage = new MimeMessage();
            emailMessage.From.Add(new MailboxAddress(null, _smtpConfig.SenderEmail));
            // The Message constructor has already turned the recipients into MailboxAddress
            // objects.
            emailMessage.To.AddRange(message.To);
            emailMessage.Subject = message.Subject;
            // The body text goes in unchanged, so any HTML in it renders as markup; a body of
            // Hello becomes a div holding Hello, a line break, then the logo.
            var bodyBuilder = new BodyBuilder { HtmlBody = $@"<div>{message.Body} <br>{svgLogo}</div>" };
            // With only HtmlBody set and no attachments added, BodyBuilder produces a single
            // text/html part rather than a multipart alternative.
            emailMessage.Body = bodyBuilder.ToMessageBody();
            return emailMessage;
        }

        /// <summary>
        /// Returns the same literal SVG markup on every call; it is embedded in the HTML body
        /// rather than attached or linked.
        /// </summary>
        private string GetLogo()
        {
            var svgLogo = @"<svg width='188' height='110' viewBox='0 0 188 110' fill='none' xmlns='http://www.w3.org/2000/svg'><circle cx='55' cy='55' r='55' fill='url(#paint0_radial)' fill-opacity='0.3' style='mix-blend-mode:multiply'/><path d='M72.9 45.06V66H68.7V52.38L63.09 66H59.91L54.27 52.38V66H50.07V45.06H54.84L61.5 60.63L68.16 45.06H72.9ZM93.1024 57.33C93.1024 57.93 93.0624 58.47 92.9824 58.95H80.8324C80.9324 60.15 81.3524 61.09 82.0924 61.77C82.8324 62.45 83.7424 62.79 84.8224 62.79C86.3824 62.79 87.4924 62.12 88.1524 60.78H92.6824C92.2024 62.38 91.2824 63.7 89.9224 64.74C88.5624 65.76 86.8924 66.27 84.9124 66.27C83.3124 66.27 81.8724 65.92 80.5924 65.22C79.3324 64.5 78.3424 63.49 77.6224 62.19C76.9224 60.89 76.5724 59.39 76.5724 57.69C76.5724 55.97 76.9224 54.46 77.6224 53.16C78.3224 51.86 79.3024 50.86 80.5624 50.16C81.8224 49.46 83.2724 49.11 84.9124 49.11C86.4924 49.11 87.9024 49.45 89.1424 50.13C90.4024 50.81 91.3724 51.78 92.0524 53.04C92.7524 54.28 93.1024 55.71 93.1024 57.33ZM88.7524 56.13C88.7324 55.05 88.3424 54.19 87.5824 53.55C86.8224 52.89 85.8924 52.56 84.7924 52.56C83.7524 52.56 82.8724 52.88 82.1524 53.52C81.4524 54.14 81.0224 55.01 80.8624 56.13H88.7524ZM103.128 66.27C101.768 66.27 100.548 66.03 99.468 65.55C98.388 65.05 97.528 64.38 96.888 63.54C96.268 62.7 95.928 61.77 95.868 60.75H100.098C100.178 61.39 100.488 61.92 101.028 62.34C101.588 62.76 102.278 62.97 103.098 62.97C103.898 62.97 104.518 62.81 104.958 62.49C105.418 62.17 105.648 61.76 105.648 61.26C105.648 60.72 105.368 60.32 104.808 60.06C104.268 59.78 103.398 59.48 102.198 59.16C100.958 58.86 99.938 58.55 99.138 58.23C98.358 57.91 97.678 57.42 97.098 56.76C96.538 56.1 96.258 55.21 96.258 54.09C96.258 53.17 96.518 52.33 97.038 51.57C97.578 50.81 98.338 50.21 99.318 49.77C100.318 49.33 101.488 49.11 102.828 49.11C104.808 49.11 106.388 49.61 107.568 50.61C108.748 51.59 109.398 52.92 109.518 54.6H105.498C105.438 53.94 105.158 53.42 104.658 53.04C104.178 52.64 103.528 52.44 102.708 52.44C101.948 52.44 101.358 52.58 100.938 52.86C100.538 53.14 100.338 53.53 100.338 54.03C100.338 54.59 100.618 55.02 101.178 55.32C101.738 55.6 102.608 55.89 103.788 56.19C104.988 56.49 105.978 56.8 106.758 57.12C107.538 57.44 108.208 57.94 108.768 58.62C109.348 59.28 109.648 60.16 109.668 61.26C109.668 62.22 109.398 63.08 108.858 63.84C108.338 64.6 107.578 65.2 106.578 65.64C105.598 66.06 104.448 66.27 103.128 66.27ZM123.076 49.14C124.336 49.14 125.456 49.42 126.436 49.98C127.416 50.52 128.176 51.33 128.716 52.41C129.276 53.47 129.556 54.75 129.556 56.25V66H125.356V56.82C125.356 55.5 125.026 54.49 124.366 53.79C123.706 53.07 122.806 52.71 121.666 52.71C120.506 52.71 119.586 53.07 118.906 53.79C118.246 54.49 117.916 55.5 117.916 56.82V66H113.716V43.8H117.916V51.45C118.456 50.73 119.176 50.17 120.076 49.77C120.976 49.35 121.976 49.14 123.076 49.14ZM133.13 55.5C133.13 53.44 133.59 51.6 134.51 49.98C135.45 48.34 136.72 47.07 138.32 46.17C139.94 45.25 141.75 44.79 143.75 44.79C146.09 44.79 148.14 45.39 149.9 46.59C151.66 47.79 152.89 49.45 153.59 51.57H148.76C148.28 50.57 147.6 49.82 146.72 49.32C145.86 48.82 144.86 48.57 143.72 48.57C142.5 48.57 141.41 48.86 140.45 49.44C139.51 50 138.77 50.8 138.23 51.84C137.71 52.88 137.45 54.1 137.45 55.5C137.45 56.88 137.71 58.1 138.23 59.16C138.77 60.2 139.51 61.01 140.45 61.59C141.41 62.15 142.5 62.43 143.72 62.43C144.86 62.43 145.86 62.18 146.72 61.68C147.6 61.16 148.28 60.4 148.76 59.4H153.59C152.89 61.54 151.66 63.21 149.9 64.41C148.16 65.59 146.11 66.18 143.75 66.18C141.75 66.18 139.94 65.73 138.32 64.83C136.72 63.91 135.45 62.64 134.51 61.02C133.59 59.4 133.13 57.56 133.13 55.5ZM156.697 57.63C156.697 55.95 157.027 54.46 157.687 53.16C158.367 51.86 159.277 50.86 160.417 50.16C161.577 49.46 162.867 49.11 164.287 49.11C165.527 49.11 166.607 49.36 167.527 49.86C168.467 50.36 169.217 50.99 169.777 51.75V49.38H174.007V66H169.777V63.57C169.237 64.35 168.487 65 167.527 65.52C166.587 66.02 165.497 66.27 164.257 66.27C162.857 66.27 161.577 65.91 160.417 65.19C159.277 64.47 158.367 63.46 157.687 62.16C157.027 60.84 156.697 59.33 156.697 57.63ZM169.777 57.69C169.777 56.67 169.577 55.8 169.177 55.08C168.777 54.34 168.237 53.78 167.557 53.4C166.877 53 166.147 52.8 165.367 52.8C164.587 52.8 163.867 52.99 163.207 53.37C162.547 53.75 162.007 54.31 161.587 55.05C161.187 55.77 160.987 56.63 160.987 57.63C160.987 58.63 161.187 59.51 161.587 60.27C162.007 61.01 162.547 61.58 163.207 61.98C163.887 62.38 164.607 62.58 165.367 62.58C166.147 62.58 166.877 62.39 167.557 62.01C168.237 61.61 168.777 61.05 169.177 60.33C169.577 59.59 169.777 58.71 169.777 57.69ZM182.909 43.8V66H178.709V43.8H182.909Z' fill='#161720'/><defs><radialGradient id='paint0_radial' cx='0' cy='0' r='1' gradientUnits='userSpaceOnUse' gradientTransform='translate(55 55) rotate(90) scale(55)'><stop offset='0.369792' stop-color='#14C8E0'/><stop offset='1' stop-color='white' stop-opacity='0'/></radialGradient></defs></svg>";
            return svgLogo;
        }

        // Function to configure and send the message
        private async Task SendAsync(MimeMessage mailMessage)
        {
            // Each message gets a new client, so no connection is reused and every send pays for a
            // connect and a login.
            using (var client = new SmtpClient())
            {
                try
                {
                    // The third argument is MailKit's useSsl; true starts TLS at connect time
                    // rather than through STARTTLS, so Port must be one where the server expects
                    // an immediate TLS handshake.
                    await client.ConnectAsync(_smtpConfig.SmtpServer, _smtpConfig.Port, true);
                    await client.AuthenticateAsync(_smtpConfig.UserName, _smtpConfig.Password);
                    await client.SendAsync(mailMessage);
                }
                catch(Exception ex)
                {
                    // Only the exception message is logged, in a new file for each failure, before
                    // the error is passed on.
                    WriteLogs(ex.Message);
                    // The original exception is not attached as InnerException, so callers get an
                    // InvalidOperationException with only the text; the original type and stack
                    // trace are lost.
                    throw new InvalidOperationException(ex.Message);
                }
                finally
                {
                    // Runs after both success and failure; the true argument sends the SMTP QUIT
                    // command before closing the socket.
                    await client.DisconnectAsync(true);
                    client.Dispose();
                }
            }
        }

        /// <summary>
        /// Public, so it can be called outside the send path; each call creates a new file rather
        /// than appending to an existing one.
        /// </summary>
        public void WriteLogs(string log)
        { 
            string exeFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Logs go beside the running assembly, not the working directory, in one folder per
            // UTC day; the date is day, abbreviated month name, four-digit year, and the month
            // name follows the current culture.
            string logFolder = Path.Combine(exeFolder, "Logs", DateTime.UtcNow.ToString("dd-MMM-yyyy"));
            if (!Directory.Exists(logFolder))
            {
                Directory.CreateDirectory(logFolder);
            }
            // Ticks counts 100-nanosecond intervals, but UtcNow advances in coarser steps, so two
            // calls close together can get the same name, and WriteAllText then replaces the
            // earlier file.
            string filePath = Path.Combine(logFolder, $"Log_{DateTime.UtcNow.Ticks}.txt");
            System.IO.File.WriteAllText(filePath, log);
        }
    }
}
