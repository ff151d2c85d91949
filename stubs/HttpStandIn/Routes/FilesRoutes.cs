// Stand-in for the download server of the label-scale updater (009): serves the files a run or test
// puts under <dataDir>/files/ at /files/<name> as plain GETs.
using System;
using System.IO;
using System.Net;

namespace HttpStandIn
{
    public class FilesRoutes : IRouteModule
    {
        public bool Handle(HttpListenerContext ctx, StandInServer server)
        {
            string path = ctx.Request.Url.AbsolutePath;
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
    }
}
