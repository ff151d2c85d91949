// Host of the PubConsole managers as the POS / back-office program uses them through COM:
// creates the manager late-bound and calls CallProm(method, URL-escaped JSON).
// Usage: PubConsoleHost <Manager> <method> [json | @file] [<method> json | @file ...]   e.g. PubConsoleHost HttpReq GetURL http://127.0.0.1:8080/files/a.txt
//        PubConsoleHost PromManager Init @init.json
//        PubConsoleHost PubConsole.Gift.AbandonGiftManager Init @init.json GiftCertAdd @add.json   (one process: Init first)
// A job CallProm does not dispatch (the gift manager's GiftPay, GiftCertUse, GiftCertAdd, UpdateGiftCertState, ...)
// is called by its public method with the plain JSON, as the POS calls it.
using System;
using System.IO;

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
                object reply = type.GetMethod("CallProm").Invoke(manager, new object[] { args[i], Uri.EscapeDataString(json) });
                var direct = type.GetMethod(args[i], new[] { typeof(string) });
                if (reply.ToString().Contains("无效的函数名称") && direct != null)
                    reply = direct.Invoke(manager, new object[] { json });
                Console.WriteLine(reply);
            }
            // The windows a call opens are non-modal: pump their messages while the first one is open, as the POS does.
            if (System.Windows.Forms.Application.OpenForms.Count > 0)
                System.Windows.Forms.Application.Run(System.Windows.Forms.Application.OpenForms[0]);
            return 0;
        }
    }
}
