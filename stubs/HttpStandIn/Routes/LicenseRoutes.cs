// Stand-in for the licence server the branch service (012) asks at http://<AddrSoftKey>:15150/check/lsv3:
// it always refuses. The answer carries no signed content, so every licence check stays failed.
using System;
using System.Net;

namespace HttpStandIn
{
    public class LicenseRoutes : IRouteModule
    {
        public bool Handle(HttpListenerContext ctx, StandInServer server)
        {
            if (!ctx.Request.Url.AbsolutePath.StartsWith("/check/", StringComparison.Ordinal))
                return false;
            StandInServer.ReadBody(ctx);
            StandInServer.Reply(ctx, "{\"Code\":1,\"Message\":\"licence refused (stand-in)\",\"Data\":{\"Content\":\"\",\"Sign\":\"\"}}");
            return true;
        }
    }
}
