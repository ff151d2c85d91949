using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using UploadFile;
using Xunit;

public class UploadFileTests
{
    /// <summary>A listener on 127.0.0.1 that records one request body and answers with the given JSON.</summary>
    private sealed class OneShotServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Thread thread;
        public string Url;
        public string Body;
        public string ContentType;

        public OneShotServer(string answer)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/up/";
            listener.Prefixes.Add(Url);
            listener.Start();
            thread = new Thread(() =>
            {
                var ctx = listener.GetContext();
                ContentType = ctx.Request.ContentType;
                using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) Body = reader.ReadToEnd();
                var bytes = Encoding.UTF8.GetBytes(answer);
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            });
            thread.Start();
        }

        public void Dispose()
        {
            thread.Join(5000);
            listener.Close();
        }
    }

    [Fact]
    public void UploadFileSendsTheFileAndReturnsTheCodeAndReply()
    {
        string file = Path.Combine(Path.GetTempPath(), "scale_" + Guid.NewGuid().ToString("N") + ".txt");
        File.WriteAllText(file, "PLU 1001 apple");
        string result;
        using (var server = new OneShotServer("{\"code\":\"1\",\"msg\":\"ok\"}"))
        {
            result = new UploadFileHelper().UploadFile(server.Url, file);
            server.Dispose();
            Assert.StartsWith("multipart/form-data", server.ContentType);
            Assert.Contains("PLU 1001 apple", server.Body);
            Assert.Contains(Path.GetFileName(file), server.Body);
        }
        Assert.Equal("1{\"code\":\"1\",\"msg\":\"ok\"}", result);
    }

    [Fact]
    public void HttpPostRelaysTheDataAndMapsTheReply()
    {
        using (var server = new OneShotServer("{\"code\":\"200\",\"message\":\"saved\"}"))
        {
            string json = "{\"url\":\"" + server.Url + "\",\"data\":{\"branch_no\":\"0001\",\"amt\":12.5}}";
            var result = JObject.Parse(new UploadFileHelper().HttpPost(json));
            server.Dispose();
            Assert.Equal("application/json", server.ContentType);
            Assert.Equal("0001", (string)JObject.Parse(server.Body)["branch_no"]);
            Assert.Equal("200", (string)result["ErrorCode"]);
            Assert.Equal("saved", (string)result["ErrorMessage"]);
        }
    }

    [Fact]
    public void HttpPostReportsAReplyWithoutCodeAsZero()
    {
        using (var server = new OneShotServer("{\"status\":\"up\"}"))
        {
            var result = JObject.Parse(new UploadFileHelper().HttpPost("{\"url\":\"" + server.Url + "\",\"data\":{}}"));
            Assert.Equal("0", (string)result["ErrorCode"]);
        }
    }
}
