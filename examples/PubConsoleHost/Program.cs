// Host of the PubConsole managers as the POS / back-office program uses them through COM:
// creates the manager late-bound and calls CallProm(method, URL-escaped JSON).
// Usage: PubConsoleHost <Manager> <method> [json | @file]   e.g. PubConsoleHost HttpReq GetURL http://127.0.0.1:8080/files/a.txt
//        PubConsoleHost PromManager Init @init.json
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
            string json = args.Length > 2 ? args[2] : "";
            if (json.StartsWith("@"))
                json = File.ReadAllText(json.Substring(1));
            object manager = Activator.CreateInstance(type);
            object reply = type.GetMethod("CallProm").Invoke(manager, new object[] { args[1], Uri.EscapeDataString(json) });
            Console.WriteLine(reply);
            return 0;
        }
    }
}
