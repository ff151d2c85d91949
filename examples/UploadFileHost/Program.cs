// Host for 005 UploadFile: UploadFileHost upload <url> <file> | post <json {"url":…,"data":{…}}>
using System;
using UploadFile;

static class Program
{
    static void Main(string[] args)
    {
        var helper = new UploadFileHelper();
        Console.WriteLine(args[0] == "upload" ? helper.UploadFile(args[1], args[2]) : helper.HttpPost(args[1]));
    }
}
