// Host of the PubConsole managers as the POS / back-office program uses them through COM:
// creates the manager late-bound and calls CallProm(method, URL-escaped JSON).
// Usage: PubConsoleHost <Manager> <method> [json | @file] [<method> json | @file ...]   e.g. PubConsoleHost HttpReq GetURL http://127.0.0.1:8080/files/a.txt
//        PubConsoleHost PromManager Init @init.json
//        PubConsoleHost PubConsole.Gift.AbandonGiftManager Init @init.json GiftCertAdd @add.json   (one process: Init first)
// A job CallProm does not dispatch (the gift manager's GiftPay, GiftCertUse, GiftCertAdd, UpdateGiftCertState, ...)
// is called by its public method with the plain JSON, as the POS calls it; one of several arguments takes them as a JSON array
// (e.g. PromManager CreateDogQr '["doginfo.jpg","D0001","pubProm.ini"]').
// After PromManager Init the till's own calls: "OperBll @sale.json" prices a sale ({"StockNo":..,"Lines":[t_rm_saleflow, ..]})
// through the promotion engine, "YunVipBll.<method> '[args]'" calls the cloud membership with its arguments as a JSON array.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PubConsole;
using PubConsole.YunVip;

namespace PubConsoleHost
{
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: PubConsoleHost <Manager> <method> [json | @file]");
                return 2;
            }
            string className = args[0].Contains(".") ? args[0] : "PubConsole." + args[0];
            Type type = Type.GetType(className + ", PubConsole", true);
            object manager = Activator.CreateInstance(type);
            for (int i = 1; i < args.Length; i += 2)
            {
                string json = i + 1 < args.Length ? args[i + 1] : "";
                if (json.StartsWith("@"))
                    json = File.ReadAllText(json.Substring(1));
                if (args[i] == "OperBll" || args[i].StartsWith("YunVipBll."))
                {
                    Console.WriteLine(args[i] == "OperBll" ? Sale(json) : Invoke(new YunVipBll(), args[i].Substring(10), json));
                    continue;
                }
                object reply = type.GetMethod("CallProm").Invoke(manager, new object[] { args[i], Uri.EscapeDataString(json) });
                var direct = type.GetMethod(args[i], new[] { typeof(string) });
                if (reply.ToString().Contains("无效的函数名称") && direct != null)
                    reply = direct.Invoke(manager, new object[] { json });
                else if (reply.ToString().Contains("无效的函数名称") && json.StartsWith("["))
                    reply = Invoke(manager, args[i], json);
                Console.WriteLine(reply);
            }
            // The windows a call opens are non-modal: pump their messages while the first one is open, as the POS does.
            if (System.Windows.Forms.Application.OpenForms.Count > 0)
                System.Windows.Forms.Application.Run(System.Windows.Forms.Application.OpenForms[0]);
            return 0;
        }

        /// <summary>Keys the lines one by one (SaleQtyInPLU on each), then totals the sale (FullAmtTOT), as the till does.</summary>
        static string Sale(string json)
        {
            JObject sale = JObject.Parse(json);
            string stockNo = (string)sale["StockNo"];
            var state = new OperState { ListSaleFlow = new List<t_rm_saleflow>() };
            var oper = new OperBll(state);
            foreach (t_rm_saleflow line in sale["Lines"].ToObject<List<t_rm_saleflow>>())
            {
                state.ListSaleFlow.Add(line);
                oper.SaleQtyInPLU(stockNo, state.ListSaleFlow, line, true, true);
            }
            oper.FullAmtTOT(stockNo, state.ListSaleFlow, "");
            var lines = state.ListSaleFlow.Select(l => new { l.item_no, l.sale_price, l.sale_qnty, l.sale_money, l.plan_no, l.is_sale_gift });
            return JsonConvert.SerializeObject(new { lines, total = state.ListSaleFlow.Sum(l => l.sale_money) });
        }

        static string Invoke(object target, string method, string json)
        {
            var m = target.GetType().GetMethod(method);
            JArray values = JArray.Parse(json);
            object[] parameters = m.GetParameters().Select((p, k) => values[k].ToObject(p.ParameterType)).ToArray();
            return JsonConvert.SerializeObject(m.Invoke(target, parameters));
        }
    }
}
