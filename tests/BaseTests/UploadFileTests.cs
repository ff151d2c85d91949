using System;
using System.IO;
using HttpStandIn;
using Newtonsoft.Json.Linq;
using Shared;
using UploadFile;
using Xunit;

/// <summary>005 against the HTTP stand-in: its file upload route keeps the file, its routes answer the relayed JSON.</summary>
public class UploadFileTests : IDisposable
{
    private readonly StandInServer server = StandInServer.Start(Ports.Free(), Path.Combine(Path.GetTempPath(), "uploadfile-" + Guid.NewGuid().ToString("N")));

    public void Dispose()
    {
        server.Dispose();
    }

    [Fact]
    public void UploadFileSendsTheFileAndReturnsTheCodeAndReply()
    {
        string file = Path.Combine(Path.GetTempPath(), "scale_" + Guid.NewGuid().ToString("N") + ".txt");
        File.WriteAllText(file, "PLU 1001 apple");

        string result = new UploadFileHelper().UploadFile(server.BaseUrl + "api/Version/UploadSqlFiles", file);

        Assert.Equal("PLU 1001 apple", File.ReadAllText(Path.Combine(server.DataDir, "files", Path.GetFileName(file))));
        Assert.Equal("200{\"code\":200,\"msg\":\"" + Path.GetFileName(file) + "\"}", result);
    }

    [Fact]
    public void HttpPostRelaysTheDataAndReportsAReplyWithoutCodeAsZero()
    {
        string json = "{\"url\":\"" + server.BaseUrl + "DataTrans/UploadSale\",\"data\":{\"branch_no\":\"0001\",\"amt\":12.5}}";

        var result = JObject.Parse(new UploadFileHelper().HttpPost(json));

        string kept = File.ReadAllText(Path.Combine(server.DataDir, "hq", "upload", "UploadSale", "000001.json"));
        Assert.Equal("0001", (string)JObject.Parse(kept)["branch_no"]);
        Assert.Equal("0", (string)result["ErrorCode"]);
    }

    [Fact]
    public void HttpPostMapsTheReplysCodeAndMessage()
    {
        string json = "{\"url\":\"" + server.BaseUrl + "MallOpenOAuth/access_token\",\"data\":{\"shopid\":\"\",\"sign\":\"\"}}";

        var result = JObject.Parse(new UploadFileHelper().HttpPost(json));

        Assert.Equal("4000001", (string)result["ErrorCode"]);
        Assert.Equal("sign check failed", (string)result["ErrorMessage"]);
    }

    [Fact]
    public void HttpPostKeepsTheReplysCodeWhenItHasNoMessage()
    {
        string json = "{\"url\":\"" + server.BaseUrl + "invoice/open\",\"data\":{\"orderNo\":\"1\"}}";

        var result = JObject.Parse(new UploadFileHelper().HttpPost(json));

        Assert.Equal("E9100", (string)result["ErrorCode"]);
        Assert.Equal("", (string)result["ErrorMessage"]);
    }
}
