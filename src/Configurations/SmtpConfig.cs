/*
 * Holds the SMTP host, port, sender address and login details used to send mail.
 */
namespace TalneLin.APIs.Configurations
{
    public class SmtpConfig
    {
        public string SmtpServer { get; set; }
        public int Port { get; set; }
        public string SenderEmail { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }

    }
}
