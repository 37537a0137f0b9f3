/*
 * Abstraction the controllers use to send a Message asynchronously and to record error text.
 */
using TalneLin.APIs.Configurations;
using MailKit.Net.Smtp;
using Microsoft.Extensions.Options;
using MimeKit;
using System.Threading.Tasks;

namespace TalneLin.APIs.Services
{
    public interface IEmailSender
    {
        Task SendEmailAsync(Message message);
        void WriteLogs(string log);
    }
}
