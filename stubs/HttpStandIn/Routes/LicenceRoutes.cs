// Stand-in for the licence service the branch service (012, JalviNoLicense) asks at
// http://<AddrSoftKey>:15150/check/lsv2|lsv3 (start the stand-in on port 15150 for it). It grants
// nothing: every request is answered with a refusal that carries no signed content, so each licence
// check of the caller fails.
using System;
using System.Net;

namespace HttpStandIn
{
    public class LicenceRoutes : IRouteModule
    {
        public bool Handle(HttpListenerContext ctx, StandInServer server)
        {
            string path = ctx.Request.Url.AbsolutePath;
            if (!path.StartsWith("/check/", StringComparison.Ordinal) || ctx.Request.HttpMethod != "POST")
                return false;
            StandInServer.ReadBody(ctx);
            server.Log(path + " -> refused");
            StandInServer.Reply(ctx, "{\"Code\":1,\"Message\":\"未授权\",\"Data\":{\"Content\":\"\",\"Sign\":\"\"}}");
            return true;
        }
    }
}
