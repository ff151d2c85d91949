// Plays the POS that asks JALVINO.NorraNix for a receipt's member points: loads the rules from the back
// office database, then hands over the receipt's sale lines, payments and member as JSON and prints the result.
// Usage: NorraNixHost.exe <connStr> <sale.json> <pay.json> <vip.json> [script.sql ...]
// The scripts, if given, are run on the database first (e.g. the part's schema and some rules).
using System;
using System.Data.SqlClient;
using System.IO;
using JALVINO.NorraNix;

class Program
{
    static void Main(string[] args)
    {
        for (int i = 4; i < args.Length; i++)
        {
            using (var conn = new SqlConnection(args[0]))
            using (var cmd = new SqlCommand(File.ReadAllText(args[i]), conn))
            {
                conn.Open();
                cmd.ExecuteNonQuery();
            }
        }
        var acc = new VipAcc();
        if (!acc.InitAccParam(args[0]))
        {
            Console.WriteLine("No points rules (t_rm_vip_set is empty).");
            return;
        }
        Console.WriteLine(acc.ComputerAcc(File.ReadAllText(args[1]), File.ReadAllText(args[2]), File.ReadAllText(args[3])));
    }
}
