/*
 * A loopback SMTP server for tests. It listens on a port picked by the operating system, serves
 * clients one at a time on a background thread with fixed replies, keeps the DATA section of each
 * message, and saves mail server settings that point at itself, so report mail sent after
 * construction reaches it. Dispose stops the listener; the pending accept then throws, and the
 * catch-all ends the thread.
 */
using GingerEx.Settings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Service.Tests
{
    /// <summary>
    /// A loopback SMTP server that keeps each message it is given (headers and body as sent).
    /// </summary>
    public class SmtpSink : IDisposable
    {
        /// <summary>
        /// Port 0 lets the operating system choose a free port, which the constructor reads back
        /// once the listener has started.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        public readonly List<string> Messages = new List<string>();

        public SmtpSink()
        {
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (TcpClient client = listener.AcceptTcpClient())
                        using (StreamReader reader = new StreamReader(client.GetStream()))
                        using (StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
                        {
                            writer.WriteLine("220 sink");
                            // Any command other than DATA and QUIT gets 250; after DATA the same
                            // 250 acknowledges the end of the message.
                            for (string line = reader.ReadLine(); line != null && !line.StartsWith("QUIT"); line = reader.ReadLine())
                            {
                                if (line.StartsWith("DATA"))
                                {
                                    writer.WriteLine("354 go on");
                                    StringBuilder message = new StringBuilder();
                                    // Every line up to the lone "." that ends an SMTP message is
                                    // kept, headers included.
                                    for (string data = reader.ReadLine(); data != "."; data = reader.ReadLine()) message.AppendLine(data);
                                    // Locked because the list is filled on the sink's thread while
                                    // the test reads it on its own thread.
                                    lock (Messages) Messages.Add(message.ToString());
                                }
                                writer.WriteLine("250 ok");
                            }
                            writer.WriteLine("221 bye");
                        }
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            // Points the stored mail settings at the loopback address and the port actually bound.
            MailServerSettings.Save(new MailServerSettings { ServerName = "127.0.0.1", Port = ((IPEndPoint)listener.LocalEndpoint).Port, UserName = "reports@company.example" });
        }

        public void Dispose() => listener.Stop();
    }
}
