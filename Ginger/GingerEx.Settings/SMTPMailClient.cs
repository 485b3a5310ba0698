using System;
using System.Net;
using System.Net.Mail;

namespace GingerEx.Settings
{
    /// <summary>
    /// Sends a mail to one address through an SMTP server (System.Net.Mail). The message starts
    /// as a test mail; callers may set its subject, body, attachments and priority first.
    /// </summary>
    public class SMTPMailClient : IDisposable
    {
        private readonly SmtpClient smtpClient;

        public MailMessage Message { get; }

        /// <summary>An empty user name sends without signing in.</summary>
        public SMTPMailClient(string userName, string password, string serverName, int port, string toAddress, string fromAddress, bool useSSL)
        {
            smtpClient = new SmtpClient(serverName, port) { EnableSsl = useSSL };
            if (!string.IsNullOrEmpty(userName))
            {
                smtpClient.Credentials = new NetworkCredential(userName, password);
            }
            Message = new MailMessage(fromAddress, toAddress, "Mail server settings test", "This mail was sent to test the mail server settings.");
        }

        /// <summary>Seconds to wait for the server (0 keeps the default).</summary>
        public int TimeOut
        {
            set { if (value > 0) smtpClient.Timeout = value * 1000; }
        }

        /// <summary>Sends the message from the given address (the account's own address by default).</summary>
        public void SendMail(string fromAddress)
        {
            if (!string.IsNullOrEmpty(fromAddress))
            {
                Message.From = new MailAddress(fromAddress);
            }
            smtpClient.Send(Message);
        }

        public void Dispose()
        {
            Message.Dispose();
            smtpClient.Dispose();
        }
    }
}
