// Stand-in for head office's socket server (not available), as a program: listens on 127.0.0.1:<port>
// for branch services (CSock.SockClient) and reads commands from stdin, one a line:
//   push <clientId> <message>                    e.g. push 0001 DataTrans/1,2,3
//   invoke <clientId> <Service:Method> [jsonArgs] e.g. invoke 0001 RptInvoiceQueryService:Query [{"param":{}}]
//   quit
// Messages the clients send (heartbeats) are printed as they arrive.
using System;
using System.Threading;
using CSock;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HeadOfficeSocket
{
    public class JsonNetSerialization : IJsonSerialization
    {
        public object Deserialize(string json, Type dataType) { return JsonConvert.DeserializeObject(json, dataType); }
        public string Serialize(object obj) { return JsonConvert.SerializeObject(obj); }
        public string Serialize(object[] array) { return JsonConvert.SerializeObject(array); }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 18000;
            if (SockClient.Serialization == null) SockClient.Serialization = new JsonNetSerialization();
            using (var server = new SockServerStandIn(port))
            {
                Console.WriteLine("head-office socket stand-in on 127.0.0.1:" + server.Port);
                new Thread(() =>
                {
                    foreach (var m in server.Received.GetConsumingEnumerable())
                        Console.WriteLine("< " + m.ClientId + " " + m.MessageBody);
                }) { IsBackground = true }.Start();
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    var parts = line.Trim().Split(new[] { ' ' }, 4, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 0) continue;
                    try
                    {
                        switch (parts[0])
                        {
                            case "quit":
                                return 0;
                            case "push":
                                if (!server.WaitForClient(parts[1], TimeSpan.FromSeconds(30))) throw new InvalidOperationException("client not connected: " + parts[1]);
                                server.Push(parts[1], line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries)[2]);
                                Console.WriteLine("pushed");
                                break;
                            case "invoke":
                                if (!server.WaitForClient(parts[1], TimeSpan.FromSeconds(30))) throw new InvalidOperationException("client not connected: " + parts[1]);
                                var answer = server.Invoke(parts[1], parts[2], parts.Length > 3 ? parts[3] : "[]", TimeSpan.FromMinutes(2));
                                Console.WriteLine(answer.Error != null ? "error: " + answer.Error
                                    : (answer.Data == null ? "null" : JToken.FromObject(answer.Data).ToString(Formatting.None)));
                                break;
                            default:
                                Console.WriteLine("commands: push <clientId> <message> | invoke <clientId> <Service:Method> [jsonArgs] | quit");
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("error: " + ex.Message);
                    }
                }
            }
            return 0;
        }
    }
}
