/*
 * Holds an outgoing email's recipients, subject, body and an optional attachments list, which
 * stays null when omitted. The constructor turns each plain address into a MailboxAddress with no
 * display name.
 */
using MimeKit;
using System.Collections.Generic;
using System.Linq;

namespace TalneLin.APIs.Services
{
    public class Message
    {
        public List<MailboxAddress> To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> Attachments { get; set; }
        public Message(IEnumerable<string> to, string subject, string body, List<string> attachments = null)
        {
            To = new List<MailboxAddress>();
            // A null sequence throws from Select; an empty one leaves To empty.
            To.AddRange(to.Select(x => new MailboxAddress(null, x)));
            Subject = subject;
            Body = body;
            Attachments = attachments;
        }
    }
}
