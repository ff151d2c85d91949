// Stand-in for the scale API that 008 PubElecApi reports its scale driver files to
// (POST {"pam":"1","signature":<AES-CBC, Base64 of the JSON list of files>}, with the code's own placeholder key).
// Path: /api/ElectronicBalance. Each report is appended to <DataDir>/elecapi/reports.txt (one JSON list a line).
// The answer lists each reported scale type (BalanceCode); the server asks for its files (isNeedCheck, lastTime)
// when <DataDir>/elecapi/wanted.txt has a line "<BalanceCode> <lastTime>", as the tester sets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HttpStandIn.Routes
{
    public class ElecApiRoutes : IRouteModule
    {
        private const string Key = "REPLACE_WITH_AES_KEY_24B";
        private const string Iv = "REPLACE_AES_IV16";

        public bool Handle(HttpListenerContext ctx, StandInServer server)
        {
            if (!ctx.Request.Url.AbsolutePath.StartsWith("/api/ElectronicBalance", StringComparison.OrdinalIgnoreCase))
                return false;
            string dir = Path.Combine(server.DataDir, "elecapi");
            Directory.CreateDirectory(dir);
            JArray files;
            try
            {
                var body = JObject.Parse(StandInServer.ReadBody(ctx));
                files = JArray.Parse(StandInServer.AesDecrypt((string)body["signature"], Key, Iv));
            }
            catch (Exception ex)
            {
                StandInServer.Reply(ctx, JsonConvert.SerializeObject(new { IsSuccess = false, MessageCode = 1, Message = "bad signature: " + ex.Message }));
                return true;
            }
            lock (this) File.AppendAllText(Path.Combine(dir, "reports.txt"), files.ToString(Formatting.None) + Environment.NewLine);

            string wantedFile = Path.Combine(dir, "wanted.txt");
            var wanted = (File.Exists(wantedFile) ? File.ReadAllLines(wantedFile) : new string[0])
                .Select(l => l.Trim().Split(new[] { ' ' }, 2)).Where(p => p.Length == 2)
                .ToDictionary(p => p[0].ToUpperInvariant(), p => p[1].Trim());
            var data = new List<object>();
            foreach (var code in files.Select(f => ((string)f["BalanceCode"] ?? "").ToUpperInvariant()).Distinct())
            {
                var first = files.First(f => ((string)f["BalanceCode"] ?? "").ToUpperInvariant() == code);
                data.Add(new
                {
                    dogNo = (string)first["DogNo"],
                    balanceCode = code,
                    collectIp = (string)first["CollectIp"],
                    lastTime = wanted.ContainsKey(code) ? wanted[code] : "",
                    isNeedCheck = wanted.ContainsKey(code)
                });
            }
            StandInServer.Reply(ctx, JsonConvert.SerializeObject(new { IsSuccess = true, MessageCode = 0, Message = "", Data = data }));
            return true;
        }
    }
}
