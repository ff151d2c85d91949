// Host for 011 Jalvino.SQ10.Core: SQ10CoreHost aes-enc|aes-dec <text> <16-char key> | des-enc|des-dec <text> | json-table <json list>
using System;
using System.Collections.Generic;
using Jalvino.SQ10.Core;

static class Program
{
    public class Row
    {
        public string code { get; set; }
        public string name { get; set; }
    }

    static void Main(string[] args)
    {
        switch (args[0])
        {
            case "aes-enc": Console.WriteLine(AesSecurity.AESEncrypt(args[1], args[2])); break;
            case "aes-dec": Console.WriteLine(AesSecurity.AESDecrypt(args[1], args[2])); break;
            case "des-enc": Console.WriteLine(DESEncrypt.Encrypt(args[1])); break;
            case "des-dec": Console.WriteLine(DESEncrypt.Decrypt(args[1])); break;
            case "json-table":
                foreach (var row in JsonKit.DeserializeJsonToList<Row>(args[1]).ToDataTable().ToList<Row>())
                    Console.WriteLine(row.code + "\t" + row.name);
                break;
        }
    }
}
