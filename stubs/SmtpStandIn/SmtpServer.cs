// Stand-in for an SMTP mail server, on 127.0.0.1. Each mail it takes is kept in the mail folder as
// <n>.eml (the message as sent) and, for each attachment, <n>_<file name> (decoded).
// SmtpStandIn.exe [port] [mailDir], or in-process: SmtpServer.Start(port, mailDir).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SmtpStandIn
{
    public class SmtpServer : IDisposable
    {
        private readonly TcpListener listener;
        private int count;

        public string MailDir { get; private set; }
        public int Port { get; private set; }

        public static SmtpServer Start(int port, string mailDir)
        {
            var server = new SmtpServer(port, mailDir);
            server.listener.Start();
            new Thread(server.Loop) { IsBackground = true }.Start();
            return server;
        }

        private SmtpServer(int port, string mailDir)
        {
            Port = port;
            MailDir = Path.GetFullPath(mailDir);
            Directory.CreateDirectory(MailDir);
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        private void Loop()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                writer.WriteLine("220 127.0.0.1 SMTP stand-in");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string cmd = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line.ToUpperInvariant();
                    if (cmd == "EHLO") { writer.WriteLine("250-127.0.0.1"); writer.WriteLine("250 8BITMIME"); }
                    else if (cmd == "HELO" || cmd == "MAIL" || cmd == "RCPT" || cmd == "RSET" || cmd == "NOOP") writer.WriteLine("250 OK");
                    else if (cmd == "DATA")
                    {
                        writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                        var data = new StringBuilder();
                        while ((line = reader.ReadLine()) != null && line != ".")
                            data.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                        Save(data.ToString());
                        writer.WriteLine("250 OK queued");
                    }
                    else if (cmd == "QUIT") { writer.WriteLine("221 Bye"); return; }
                    else writer.WriteLine("502 Command not implemented");
                }
            }
        }

        /// <summary>Keeps the message and writes out each base64 attachment it carries.</summary>
        private void Save(string message)
        {
            int n = Interlocked.Increment(ref count);
            File.WriteAllText(Path.Combine(MailDir, n + ".eml"), message);
            Match boundary = Regex.Match(message, "boundary=\"?([^\";\r\n]+)\"?", RegexOptions.IgnoreCase);
            if (!boundary.Success) return;
            foreach (string part in message.Split(new[] { "--" + boundary.Groups[1].Value }, StringSplitOptions.None))
            {
                int split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (split < 0) continue;
                string head = part.Substring(0, split);
                Match name = Regex.Match(head, "filename=\"?([^\";\r\n]+)\"?", RegexOptions.IgnoreCase);
                if (!name.Success || !Regex.IsMatch(head, "Content-Transfer-Encoding:\\s*base64", RegexOptions.IgnoreCase)) continue;
                byte[] body = Convert.FromBase64String(Regex.Replace(part.Substring(split), "\\s", ""));
                File.WriteAllBytes(Path.Combine(MailDir, n + "_" + Path.GetFileName(name.Groups[1].Value)), body);
            }
        }

        public void Dispose()
        {
            listener.Stop();
        }

        /// <summary>SmtpStandIn.exe [port] [mailDir]: serves until Enter is pressed or stdin closes.</summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 2525;
            string dir = args.Length > 1 ? args[1] : "mail";
            using (Start(port, dir))
            {
                Console.WriteLine("SMTP stand-in on 127.0.0.1:" + port + ", mail in " + Path.GetFullPath(dir));
                if (Console.In.ReadLine() == null) Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
