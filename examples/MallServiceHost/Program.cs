// Plays the POS host of JALVINO.Mall.Service: fills MSConfig from a settings file, calls one service, shows the forms.
// mono MallServiceHost.exe <settings file> <command> [args]
//   sale <order.json>            lottery chances after a sale (rule from the database)
//   upload <rows.json>           manual re-upload of RewardLose rows
//   timer [seconds]              retry timer: one run after 5 s, then exit after the given seconds (default 10)
//   v2 <order.json> <draw.json>  receipt-mode lottery, the draw settings handed in through InvokePrepared
//   activities | records [page] | winning [page] [cashStatus]
//   form                         activity list, then the winning-record query form
//   sql <file.sql>               runs a T-SQL file on the POS database (schema, rule and sale rows for a run)
//   cash <id> <activityId>       the prize redemption dialog for one record
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using JALVINO.Mall.Service.Model;
using JALVINO.Mall.Service.Model.BO;
using JALVINO.Mall.Service.Model.DB;
using JALVINO.Mall.Service.Model.Web;
using JALVINO.Mall.Service.Service;
using JALVINO.Mall.Service.UI;
using Newtonsoft.Json;

static class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.WriteLine("usage: MallServiceHost <settings file> sale|upload|timer|v2|activities|records|winning|form|cash|sql [args]");
            return 1;
        }
        // key=value lines: ShopId, BranchNo, IsTest, PrivateKey, IV go to MSConfig, the rest to MSConfig.Settings
        foreach (string line in File.ReadAllLines(args[0]).Where(l => l.Contains("=") && !l.StartsWith("#")))
        {
            string key = line.Substring(0, line.IndexOf('=')).Trim(), value = line.Substring(line.IndexOf('=') + 1).Trim();
            switch (key)
            {
                case "ShopId": MSConfig.ShopId = value; break;
                case "BranchNo": MSConfig.BranchNo = value; break;
                case "IsTest": MSConfig.IsTest = value == "true"; break;
                case "PrivateKey": MSConfig.PrivateKey = value; break;
                case "IV": MSConfig.IV = value; break;
                default: MSConfig.Settings[key] = value; break;
            }
        }
        string a2 = args.Length > 2 ? args[2] : null;
        MInvokeResult result;
        switch (args[1])
        {
            case "sale":
                result = new LotteryServiceV3().Invoke(Read<MOrder>(a2));
                break;
            case "upload":
                result = new LotteryServiceV3().Upload(Read<List<RewardLose>>(a2));
                break;
            case "timer":
                new LotteryUploadTimer().Start();
                Thread.Sleep(1000 * int.Parse(a2 ?? "10"));
                Console.WriteLine("timer ran; see servicelog/lottery3_auto");
                return 0;
            case "v2":
                var v2 = new LotteryServiceV2();
                LotteryDrawInfo draw = Read<LotteryDrawInfo>(args[3]);
                v2.InvokePrepared += o => draw;
                result = v2.Invoke(Read<MOrder>(a2));
                break;
            case "activities":
                result = new LActivityService().Invoke(null);
                break;
            case "records":
                result = new LRecordService().Invoke(new LRecordRequest() { pageNumber = int.Parse(a2 ?? "1"), pageSize = 20 });
                break;
            case "winning":
                result = new LWinningRecordService().Invoke(new WinningRecordRequest() { pageNumber = int.Parse(a2 ?? "1"), pageSize = 20, cashStatus = args.Length > 3 ? int.Parse(args[3]) : 0 });
                break;
            case "form":
                result = new LActivityService().Invoke(null);
                var frm = new FrmWinningRecordsQuery();
                frm.LoadActivity(result.Result as List<LotteryActivity> ?? new List<LotteryActivity>());
                Application.Run(frm);
                break;
            case "sql":
                using (var conn = new System.Data.SqlClient.SqlConnection(JALVINO.Mall.Service.Business.DBAccess.ConnectionString))
                {
                    conn.Open();
                    Console.WriteLine(new System.Data.SqlClient.SqlCommand(File.ReadAllText(a2), conn).ExecuteNonQuery() + " rows");
                }
                return 0;
            case "cash":
                using (var cash = new FrmCashPrize(new List<LExchangePrize>() { new LExchangePrize() { id = long.Parse(a2), lotteryActivityId = long.Parse(args[3]) } }))
                {
                    cash.ShowDialog();
                    Console.WriteLine("CashResult: " + cash.CashResult);
                }
                return 0;
            default:
                Console.WriteLine("unknown command " + args[1]);
                return 1;
        }
        Console.WriteLine(result == null ? "no result (no rule / config matched)" : JsonConvert.SerializeObject(result, Formatting.Indented));
        return result != null && result.Success ? 0 : 2;
    }

    static T Read<T>(string file)
    {
        return JsonConvert.DeserializeObject<T>(File.ReadAllText(file));
    }
}
