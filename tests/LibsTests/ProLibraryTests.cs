using System;
using System.IO;
using System.Net;
using System.Windows.Forms;
using HttpStandIn;
using Newtonsoft.Json.Linq;
using ProLibrary;
using Xunit;

/// <summary>The HTTP stand-in on the port App.config points the services at.</summary>
public class HttpFixture : IDisposable
{
    public readonly string DataDir = Path.Combine(Path.GetTempPath(), "libstests-http-" + Guid.NewGuid().ToString("N"));
    public readonly StandInServer Server;

    public HttpFixture()
    {
        Server = StandInServer.Start(18907, DataDir);
    }

    public void Dispose()
    {
        Server.Dispose();
    }
}

[CollectionDefinition("http")]
public class HttpCollection : ICollectionFixture<HttpFixture>
{
}

[Collection("http")]
public class ProLibraryTests
{
    private readonly HttpFixture http;
    private readonly string appDir = Path.Combine(Path.GetTempPath(), "libstests-app-" + Guid.NewGuid().ToString("N"));

    public ProLibraryTests(HttpFixture http)
    {
        this.http = http;
        Directory.CreateDirectory(appDir);
    }

    [Fact]
    public void QrLoginImageThenScanResult()
    {
        var lib = new MainLib();
        JObject qr = JObject.Parse(lib.GetQrCodeImage(appDir, "pos", "0001", "01", "DOG1", "1", "1"));
        Assert.True(File.Exists((string)qr["fileName"]));
        Assert.Equal("3000", (string)qr["reqRate"]);
        Assert.Equal("2", (string)JObject.Parse(lib.LoopRet("0001", "1001", "oper"))["ErrorCode"]);

        // The member's phone scans the code.
        string ticket = File.ReadAllText(Path.Combine(http.DataDir, "qrlogin", "0001.ticket"));
        new WebClient().DownloadString(http.Server.BaseUrl + "qrlogin/scan?ticket=" + ticket + "&openId=oWX1");
        Assert.Equal("oWX1", (string)JObject.Parse(lib.LoopRet("0001", "1001", "oper"))["openId"]);

        // Within 120 s the same image is handed out again without asking the service.
        JObject again = JObject.Parse(new MainLib().GetQrCodeImage(appDir, "pos", "0001", "01", "DOG1", "1", "0"));
        Assert.Equal((string)qr["fileName"], (string)again["fileName"]);
    }

    [Fact]
    public void QrLoginRefusedGivesErrorAndClearsTheKeptImage()
    {
        var lib = new MainLib();
        string kept = (string)JObject.Parse(lib.GetQrCodeImage(appDir, "pos", "0001", "01", "DOG1", "1", "1"))["fileName"];
        JObject qr = JObject.Parse(lib.GetQrCodeImage(appDir, "pos", "0001", "01", "", "1", "1"));
        Assert.Equal("0", (string)qr["ErrorCode"]);
        Assert.False(File.Exists(kept));
        Assert.Equal("", PubElecApi.SIIniFile.GetLocalSysParam("app_env", "fileName", "x", Path.Combine(appDir, "pubProm.ini")));
    }

    [Fact]
    public void DongleQrIsWrittenOnceForEachId()
    {
        string image = Path.Combine(Application.StartupPath, "doginfo.jpg");
        string ini = "libstests-dog.ini";
        File.Delete(image);
        var lib = new MainLib();
        lib.CreateDogQr("doginfo.jpg", "DOG-A", ini);
        Assert.True(new FileInfo(image).Length >= 5120);
        Assert.Equal("DOG-A", PubElecApi.SIIniFile.GetLocalSysParam("app_env", "doginfo", "", Application.StartupPath + "\\" + ini));

        DateTime written = File.GetLastWriteTimeUtc(image);
        System.Threading.Thread.Sleep(1100);
        lib.CreateDogQr("doginfo.jpg", "DOG-A", ini);
        Assert.Equal(written, File.GetLastWriteTimeUtc(image));
    }
}
