// Stand-in for the head-office web API the branch service (012) talks to, kept under <dataDir>/hq/:
//   POST /DataTrans/Download          rows from hq/download/<DownloadType number>.json (a JSON array); the
//                                     breakpoint is the row count, so a caller already at it gets no rows;
//                                     rows head office deleted from hq/download/<number>.deleted.json
//   POST /DataTrans/Upload*           the body is kept as hq/upload/<route>/<n>.json; answers Success
//   POST /DataTrans/Verify*UploadData the flow numbers held for the day (FLOW_NO/flow_no of uploaded rows
//                                     whose oper_date is CheckDate; com_no of UploadVipDeductFlow rows for
//                                     VerifyVipDeductUploadData)
//   POST /DataTrans/GetWXOrderShareCard  rows of hq/download/WXOrderShareCard.json whose sheet_no was asked
//   POST /BranchConfiguration/*       TestConnection: Success; CheckUpdate/CheckPosUpdate: hq/version.json or
//                                     hq/posversion.json (no new version when missing)
//   GET  /UploadFiles/...             files under <dataDir>/UploadFiles/
using System;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HttpStandIn
{
    public class BranchServiceRoutes : IRouteModule
    {
        private static readonly object _lock = new object();

        public bool Handle(HttpListenerContext ctx, StandInServer server)
        {
            string path = ctx.Request.Url.AbsolutePath;
            string hq = Path.Combine(server.DataDir, "hq");
            if (path.StartsWith("/UploadFiles/", StringComparison.Ordinal) && ctx.Request.HttpMethod == "GET")
            {
                string file = Path.Combine(server.DataDir, Uri.UnescapeDataString(path.TrimStart('/')).Replace('/', Path.DirectorySeparatorChar));
                if (File.Exists(file)) StandInServer.Reply(ctx, File.ReadAllBytes(file), "application/octet-stream");
                else StandInServer.Reply(ctx, "no file", "text/plain", 404);
                return true;
            }
            if (!path.StartsWith("/DataTrans/", StringComparison.Ordinal) && !path.StartsWith("/BranchConfiguration/", StringComparison.Ordinal))
                return false;
            string route = path.Substring(path.LastIndexOf('/') + 1);
            string body = StandInServer.ReadBody(ctx);
            JToken request = string.IsNullOrWhiteSpace(body) ? JValue.CreateNull() : JToken.Parse(body);
            JObject answer;
            lock (_lock)
            {
                if (route == "Download") answer = Download(hq, (JObject)request);
                else if (route.StartsWith("Upload", StringComparison.Ordinal)) answer = Keep(hq, route, body);
                else if (route.StartsWith("Verify", StringComparison.Ordinal)) answer = Verify(hq, route, (JObject)request);
                else if (route == "GetWXOrderShareCard") answer = ShareCards(hq, request);
                else if (route == "CheckUpdate" || route == "CheckPosUpdate")
                {
                    string file = Path.Combine(hq, route == "CheckUpdate" ? "version.json" : "posversion.json");
                    StandInServer.Reply(ctx, File.Exists(file) ? File.ReadAllText(file) : "{\"Version\":\"0.0.0.0\",\"Files\":[]}");
                    return true;
                }
                else answer = Ok(null);
            }
            StandInServer.Reply(ctx, answer.ToString(Formatting.None));
            return true;
        }

        private static JObject Ok(JToken data)
        {
            return new JObject { ["Success"] = true, ["Message"] = "", ["Data"] = data };
        }

        private static JObject Download(string hq, JObject p)
        {
            string file = Path.Combine(hq, "download", (string)p["DownloadType"] + ".json");
            var rows = File.Exists(file) ? JArray.Parse(File.ReadAllText(file)) : new JArray();
            long held = rows.Count, from = 0;
            var last = p["LastTimestamp"];
            if (last != null && last.Type == JTokenType.String)
            {
                var bytes = Convert.FromBase64String((string)last);
                foreach (var b in bytes) from = (from << 8) | b;
            }
            var sent = new JArray(rows.Skip((int)Math.Min(from, held)));
            var stamp = BitConverter.GetBytes(held);
            Array.Reverse(stamp);
            var answer = Ok(sent);
            answer["Rows"] = sent.Count;
            answer["CurrentTimestamp"] = Convert.ToBase64String(stamp);
            string deleted = Path.Combine(hq, "download", (string)p["DownloadType"] + ".deleted.json");
            var deletedRows = File.Exists(deleted) ? JArray.Parse(File.ReadAllText(deleted)) : new JArray();
            answer["DeletedData"] = deletedRows;
            answer["CurrentDeletedIndex"] = deletedRows.Count;
            return answer;
        }

        private static JObject Keep(string hq, string route, string body)
        {
            string dir = Path.Combine(hq, "upload", route);
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, (Directory.GetFiles(dir).Length + 1).ToString("D6") + ".json"), body);
            return Ok(null);
        }

        private static JObject Verify(string hq, string route, JObject p)
        {
            var day = ((DateTime)p["CheckDate"]).Date;
            var flows = new JArray();
            bool deduct = route == "VerifyVipDeductUploadData";
            string dir = Path.Combine(hq, "upload", deduct ? "UploadVipDeductFlow" : "Upload");
            if (Directory.Exists(dir))
                foreach (var file in Directory.GetFiles(dir).OrderBy(f => f))
                {
                    var body = JToken.Parse(File.ReadAllText(file));
                    var data = (body as JArray) ?? (body["Data"] as JArray);
                    if (data == null) continue;
                    foreach (JObject row in data)
                    {
                        var date = row["oper_date"];
                        var flow = deduct ? (row["com_no"] ?? row["Com_NO"]) : (row["FLOW_NO"] ?? row["flow_no"]);
                        if (flow != null && date != null && date.Type != JTokenType.Null && ((DateTime)date).Date == day)
                            flows.Add(flow);
                    }
                }
            return Ok(flows);
        }

        private static JObject ShareCards(string hq, JToken sheetNos)
        {
            string file = Path.Combine(hq, "download", "WXOrderShareCard.json");
            var asked = sheetNos is JArray ? sheetNos.Select(t => (string)t).ToList() : new System.Collections.Generic.List<string>();
            var rows = File.Exists(file) ? JArray.Parse(File.ReadAllText(file)) : new JArray();
            return Ok(new JArray(rows.Where(r => asked.Contains((string)r["sheet_no"]))));
        }
    }
}
