// Host of the PubConsole managers as the POS / back-office program uses them through COM:
// creates the manager late-bound and calls CallProm(method, URL-escaped JSON).
// Usage: PubConsoleHost <Manager> <method> [json | @file] [<method> json | @file ...]   e.g. PubConsoleHost HttpReq GetURL http://127.0.0.1:8080/files/a.txt
//        PubConsoleHost PromManager Init @init.json
//        PubConsoleHost PubConsole.Gift.AbandonGiftManager Init @init.json GiftCertAdd @add.json   (one process: Init first)
// A job CallProm does not dispatch is called by its public method, as a COM host calls it: one that takes a string with the
// plain JSON (the gift manager's GiftPay, GiftCertUse, ...), any with its arguments as a JSON array (none: '[]' or nothing),
// e.g. PromManager Init @init.json CreateDogQr '["doginfo.jpg","D0001","pos.ini"]' YunkeUpdateRequest
// After PromManager Init the till's own calls: "OperBll @sale.json" prices a sale ({"StockNo":..,"Lines":[t_rm_saleflow, ..]})
// through the promotion engine, "YunVipBll.<method> '[args]'" calls the cloud membership the same way.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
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
                if (args[i] == "OperBll")
                {
                    Console.WriteLine(Sale(json));
                    continue;
                }
                bool yun = args[i].StartsWith("YunVipBll.");
                object target = yun ? new YunVipBll() : manager;
                string name = yun ? args[i].Substring(10) : args[i];
                object reply = yun ? null : type.GetMethod("CallProm").Invoke(manager, new object[] { name, Uri.EscapeDataString(json) });
                if ((yun || reply.ToString().Contains("无效的函数名称")) && target.GetType().GetMethod(name) != null)
                    reply = Call(target, name, json);
                Console.WriteLine(reply as string ?? JsonConvert.SerializeObject(reply));
            }
            // The windows a call opens are non-modal: pump their messages while the first one is open, as the POS does.
            if (System.Windows.Forms.Application.OpenForms.Count > 0)
                System.Windows.Forms.Application.Run(System.Windows.Forms.Application.OpenForms[0]);
            // Work a call leaves on the thread pool (YunkeUpdateRequest's task) ends before the host does, as the POS outlives it.
            int max, free, io;
            do { Thread.Sleep(100); ThreadPool.GetMaxThreads(out max, out io); ThreadPool.GetAvailableThreads(out free, out io); } while (free < max);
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

        /// <summary>Calls the public method by name with the JSON array's values in order (a left-out optional parameter
        /// takes its default); text that isn't an array, or a one-string method's array of objects, is the one argument.</summary>
        static object Call(object target, string name, string json)
        {
            var m = target.GetType().GetMethod(name);
            JArray values = json.Trim() == "" ? new JArray() : json.TrimStart().StartsWith("[") ? JArray.Parse(json) : new JArray(json);
            if (m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(string) && values.Any(v => v is JContainer))
                values = new JArray(json);
            object[] parameters = m.GetParameters().Select((p, k) => k < values.Count ? values[k].ToObject(p.ParameterType) : p.DefaultValue).ToArray();
            return m.Invoke(target, parameters);
        }
    }
}
