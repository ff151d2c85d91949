// Stand-in for the suite's outside HTTP services (head office, cloud member, e-invoice, lottery mall,
// scale API, QR login, update downloads): one server on 127.0.0.1 with a route module per service.
// Each module lives in Routes/ and keeps what it is handed in the data folder.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace HttpStandIn
{
    /// <summary>A service's routes. Returns false when the request is not one of its own.</summary>
    public interface IRouteModule
    {
        bool Handle(HttpListenerContext ctx, StandInServer server);
    }

    public class StandInServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly IRouteModule[] modules;

        public int Port { get; private set; }
        public string DataDir { get; private set; }
        public string BaseUrl { get { return "http://127.0.0.1:" + Port + "/"; } }

        public StandInServer(int port, string dataDir)
        {
            Port = port;
            DataDir = Path.GetFullPath(dataDir);
            Directory.CreateDirectory(DataDir);
            modules = typeof(StandInServer).Assembly.GetTypes()
                .Where(t => typeof(IRouteModule).IsAssignableFrom(t) && !t.IsInterface && !t.IsAbstract)
                .OrderBy(t => t == typeof(YunVipRoutes)) // it takes any POST under /member/, so it is asked last
                .Select(t => (IRouteModule)Activator.CreateInstance(t)).ToArray();
            listener.Prefixes.Add(BaseUrl);
        }

        public static StandInServer Start(int port, string dataDir)
        {
            var server = new StandInServer(port, dataDir);
            server.listener.Start();
            new Thread(server.Loop) { IsBackground = true }.Start();
            return server;
        }

        private void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
            }
        }

        private void Serve(HttpListenerContext ctx)
        {
            try
            {
                Log(ctx.Request.HttpMethod + " " + ctx.Request.Url.PathAndQuery);
                if (!modules.Any(m => m.Handle(ctx, this)))
                    Reply(ctx, "no route " + ctx.Request.Url.AbsolutePath, "text/plain", 404);
            }
            catch (Exception ex)
            {
                Log(ex.ToString());
                try { Reply(ctx, ex.Message, "text/plain", 500); } catch (Exception) { }
            }
        }

        private static readonly ConditionalWeakTable<HttpListenerContext, string> bodies = new ConditionalWeakTable<HttpListenerContext, string>();

        /// <summary>The request's body, read once: a module that reads it and declines leaves it for the next.</summary>
        public static string ReadBody(HttpListenerContext ctx)
        {
            return bodies.GetValue(ctx, c =>
            {
                using (var reader = new StreamReader(c.Request.InputStream, c.Request.ContentEncoding ?? Encoding.UTF8))
                    return reader.ReadToEnd();
            });
        }

        public static void Reply(HttpListenerContext ctx, string text, string contentType = "application/json", int status = 200)
        {
            Reply(ctx, Encoding.UTF8.GetBytes(text ?? ""), contentType + "; charset=utf-8", status);
        }

        public static void Reply(HttpListenerContext ctx, byte[] body, string contentType, int status = 200)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = contentType;
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.OutputStream.Close();
        }

        /// <summary>AES-CBC with PKCS7 padding, key and IV given as UTF-8 text, cipher text in base64: the way the suite's
        /// services encrypt what they exchange.</summary>
        public static string AesEncrypt(string text, string key, string iv)
        {
            using (Aes aes = CreateAes(key, iv))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        public static string AesDecrypt(string base64, string key, string iv)
        {
            using (Aes aes = CreateAes(key, iv))
            {
                byte[] bytes = Convert.FromBase64String(base64);
                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        private static Aes CreateAes(string key, string iv)
        {
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = Encoding.UTF8.GetBytes(key);
            aes.IV = Encoding.UTF8.GetBytes(iv);
            return aes;
        }

        /// <summary>Appends a line to requests.log in the data folder, for the tester to read.</summary>
        public void Log(string line)
        {
            lock (this) File.AppendAllText(Path.Combine(DataDir, "requests.log"), DateTime.Now.ToString("HH:mm:ss ") + line + Environment.NewLine);
        }

        public void Dispose()
        {
            listener.Close();
        }

        /// <summary>HttpStandIn.exe [port] [dataDir]: serves until Enter is pressed or stdin closes.</summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8090;
            string dir = args.Length > 1 ? args[1] : "httpdata";
            using (Start(port, dir))
            {
                Console.WriteLine("HTTP stand-in on 127.0.0.1:" + port + ", data in " + Path.GetFullPath(dir));
                if (Console.In.ReadLine() == null) Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
