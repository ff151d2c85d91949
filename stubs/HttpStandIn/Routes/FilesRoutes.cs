// Stand-in for the download server of the label-scale updater (009) and the promotion update centre (007):
// serves the files a run or test puts under <dataDir>/files/ at /files/<name> as plain GETs, and keeps the
// file of a multipart POST to .../api/Version/UploadSqlFiles there under its own name.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace HttpStandIn
{
    public class FilesRoutes : IRouteModule
    {
        public bool Handle(HttpListenerContext ctx, StandInServer server)
        {
            string path = ctx.Request.Url.AbsolutePath;
            if (path.EndsWith("/api/Version/UploadSqlFiles", StringComparison.Ordinal) && ctx.Request.HttpMethod == "POST")
            {
                Upload(ctx, server);
                return true;
            }
            if (!path.StartsWith("/files/", StringComparison.Ordinal) || ctx.Request.HttpMethod != "GET")
                return false;
            string name = Path.GetFileName(Uri.UnescapeDataString(path.Substring("/files/".Length)));
            string file = Path.Combine(server.DataDir, "files", name);
            if (name.Length == 0 || !File.Exists(file))
                StandInServer.Reply(ctx, "no file " + name, "text/plain", 404);
            else
                StandInServer.Reply(ctx, File.ReadAllBytes(file), "application/octet-stream");
            return true;
        }

        /// <summary>One file part: its headers end at the first blank line, its bytes at the closing boundary.</summary>
        private static void Upload(HttpListenerContext ctx, StandInServer server)
        {
            byte[] body;
            using (var ms = new MemoryStream())
            {
                ctx.Request.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }
            string text = Encoding.GetEncoding("ISO-8859-1").GetString(body);   // one char a byte, so indexes match
            string boundary = ctx.Request.ContentType.Substring(ctx.Request.ContentType.IndexOf("boundary=", StringComparison.Ordinal) + 9);
            int headEnd = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            int nameAt = text.IndexOf("filename=\"", StringComparison.Ordinal);
            int end = text.IndexOf("\r\n--" + boundary, headEnd, StringComparison.Ordinal);
            if (headEnd < 0 || nameAt < 0 || nameAt > headEnd || end < 0)
            {
                StandInServer.Reply(ctx, "{\"code\":400,\"msg\":\"no file part\"}", "application/json", 400);
                return;
            }
            string name = Path.GetFileName(text.Substring(nameAt + 10, text.IndexOf('"', nameAt + 10) - nameAt - 10));
            Directory.CreateDirectory(Path.Combine(server.DataDir, "files"));
            using (var file = File.Create(Path.Combine(server.DataDir, "files", name)))
                file.Write(body, headEnd + 4, end - headEnd - 4);
            StandInServer.Reply(ctx, "{\"code\":200,\"msg\":\"" + name + "\"}");
        }
    }
}
