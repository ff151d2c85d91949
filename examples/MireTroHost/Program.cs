// Host for 013 MireTro: MireTroHost <db file> <sql> [<sql> …]: runs the statements in one transaction, then prints the last one's rows.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MireTro;

static class Program
{
    static void Main(string[] args)
    {
        var helper = new SqliteHelper { ConnectString = "Data Source=" + args[0], LocalDbPath = args[0] };
        helper.ExecuteSql(args.Skip(1).Take(args.Length - 2).Select(sql => new SqlLiteTranParm { CommandText = sql }).ToList());
        DataTable table = helper.GetData(args[args.Length - 1]);
        foreach (DataRow row in table.Rows)
            Console.WriteLine(string.Join("\t", row.ItemArray));
    }
}
