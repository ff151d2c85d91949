using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using Newtonsoft.Json.Linq;
using ProLibrary;
using Shared;
using StandIns;
using Xunit;

public class SqlFixture : IDisposable
{
    public readonly SqlStandIn Sql = new SqlStandIn();

    public void Dispose()
    {
        Sql.Dispose();
    }
}

[Collection("http")]
public class ProLibraryDbTests : IClassFixture<SqlFixture>
{
    private readonly HttpFixture http;
    private readonly string server, db, cs;
    private readonly string appDir = Path.Combine(Path.GetTempPath(), "libstests-app-" + Guid.NewGuid().ToString("N"));

    public ProLibraryDbTests(HttpFixture http, SqlFixture sql)
    {
        this.http = http;
        server = "127.0.0.1," + sql.Sql.Port;
        db = "bo" + Guid.NewGuid().ToString("N").Substring(0, 8);
        cs = sql.Sql.ConnectionString(db);
        SqlStandIn.RunScript(cs, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sql", "006_schema.sql"));
        Directory.CreateDirectory(appDir);

        string dir = Path.Combine(http.DataDir, "prolibrary");
        Directory.CreateDirectory(Path.Combine(dir, "img"));
        foreach (string name in new[] { "boss", "ad1", "vip", "recharge", "shop" })
            using (var bitmap = new Bitmap(60, 60))
                bitmap.Save(Path.Combine(dir, "img", name + ".jpg"), ImageFormat.Jpeg);
        File.WriteAllText(Path.Combine(dir, "shops.json"), new JArray(new JObject
        {
            ["dogno"] = "DOG1_G1", ["shopid"] = "880001", ["secretKey"] = "0123456789abcdef", ["secretOffset"] = "abcdef0123456789",
            ["boss"] = new JObject { ["ad_weburl"] = "", ["ad6_url"] = "http://ads.example/6", ["ad_flag"] = "1", ["ad1_flag"] = "1", ["ver"] = 2,
                                     ["bossqrurl"] = "/prolibrary/img/boss.jpg", ["ad1_url"] = "/prolibrary/img/ad1.jpg" },
            ["microshop"] = new JObject { ["vipImageUrl"] = "/prolibrary/img/vip.jpg", ["rechargeImageUrl"] = "/prolibrary/img/recharge.jpg", ["qrCodeUrl"] = "/prolibrary/img/shop.jpg" },
            ["appids"] = new JArray(new JObject { ["type"] = "0", ["appid"] = "wx0001" }, new JObject { ["type"] = "9", ["appid"] = "wx0009" }),
        }).ToString());
    }

    void Exec(string sql, params object[] args) => SqlStandIn.Exec(cs, sql, args);

    object Scalar(string sql, params object[] args) => SqlStandIn.Scalar(cs, sql, args);

    string SysValue(string id, string column = "sys_var_value")
    {
        return Scalar("select " + column + " from t_sys_system where sys_var_id = @p0", id) as string;
    }

    [Fact]
    public void WeChatMerchantCodeIsSavedToTheDatabase()
    {
        new MainLib().WXSaveQRCodeRequest(server, db, "sa", "sa", "true", "G1", "DOG1");
        Wait.Until(() => Scalar("select count(1) from t_wxd_qrcode_image where qrcode_type = '3'") as int? == 1, "the background job did not finish");
        byte[] saved = (byte[])Scalar("select qrcode_image from t_wxd_qrcode_image where qrcode_type = '3'");
        Assert.Equal(File.ReadAllBytes(Path.Combine(http.DataDir, "prolibrary", "Images", "880001_880001.jpg")), saved);
    }

    [Fact]
    public void BossHelperAdsAndCodesAreUpdated()
    {
        string ini = Path.Combine(appDir, "boss.ini");
        File.WriteAllText(ini, "[app_env]\nboss_u_ver=1\n");
        new MainLib().CheckBossHelpShopUpgrade(server, db, "sa", "sa", "true", "G1", "DOG1", appDir, "boss.ini");
        Wait.Until(() => PubElecApi.SIIniFile.GetLocalSysParam("app_env", "boss_guid", "", ini) == "G1", "the background job did not finish");

        Assert.Equal("880001", SysValue("boss3_shopid"));
        Assert.Equal("http://img.example/shopinfo/bosshelper3", SysValue("boss_ad_weburl"));
        Assert.Equal("http://ads.example/6", SysValue("boss_ad6_url"));
        Assert.Equal("1", PubElecApi.SIIniFile.GetLocalSysParam("app_env", "ad1_flag", "", ini));
        Assert.Equal("0", PubElecApi.SIIniFile.GetLocalSysParam("app_env", "ad2_flag", "", ini));
        Assert.Equal("2", PubElecApi.SIIniFile.GetLocalSysParam("app_env", "boss_u_ver", "", ini));
        Assert.True(File.Exists(Path.Combine(appDir, "bosshelperQRCodeImage.jpg")));
        Assert.True(File.Exists(Path.Combine(appDir, "bossad1Image.jpg")));
        Assert.False(File.Exists(Path.Combine(appDir, "bossad2Image.jpg")));
    }

    [Fact]
    public void MicroShopCodesAreDownloadedOnce()
    {
        new MainLib().WxShopQRCodeRequest(server, db, "sa", "sa", "880001", "true");
        Wait.Until(() => SysValue("wx_rechargeImageUrl", "memo") != null, "the background job did not finish");
        Assert.Equal(3, Scalar("select count(1) from t_wxd_qrcode_image"));
        Assert.Equal(http.Server.BaseUrl + "prolibrary/img/shop.jpg", SysValue("wx_qrCodeUrl", "memo"));
    }

    [Fact]
    public void MicroShopCodesWithoutALinkAreSkipped()
    {
        string shops = Path.Combine(http.DataDir, "prolibrary", "shops.json");
        JArray list = JArray.Parse(File.ReadAllText(shops));
        list[0]["microshop"]["qrCodeUrl"] = "";
        list[0]["microshop"]["vipImageUrl"] = "";
        File.WriteAllText(shops, list.ToString());

        new MainLib().WxShopQRCodeRequest(server, db, "sa", "sa", "880001", "true");
        Wait.Until(() => SysValue("wx_rechargeImageUrl", "memo") != null, "the background job did not finish");
        Assert.Equal(1, Scalar("select count(1) from t_wxd_qrcode_image"));
        Assert.Equal(1, Scalar("select count(1) from t_wxd_qrcode_image where qrcode_type = '2'"));
    }

    [Fact]
    public void AppidsComeWithATokenThatIsCached()
    {
        Exec("insert into t_sys_system(sys_var_id, sys_var_value) values('wxsf_privateSecretKey', @p0), ('wxsf_privateSecretOffset', @p1)", "0123456789abcdef", "abcdef0123456789");
        var lib = new MainLib();
        Assert.Equal("wx0001$$wx0009", lib.GetWxShopAppid("hbposv10", server, db, "sa", "sa", "880001", "true"));
        string token = SysValue("wx_accesstoken", "vch_file");
        Assert.True(File.Exists(Path.Combine(http.DataDir, "prolibrary", "tokens", token)));

        // A cached token the service no longer knows is fetched again once.
        Exec("update t_sys_system set vch_file = 'stale' where sys_var_id = 'wx_accesstoken'");
        Assert.Equal("wx0001$$wx0009", lib.GetWxShopAppid("hbposv10", server, db, "sa", "sa", "880001", "true"));
        Assert.NotEqual("stale", SysValue("wx_accesstoken", "vch_file"));
    }

    [Fact]
    public void AppidWithoutShopKeysIsAnError()
    {
        string ret = new MainLib().GetWxShopAppid("hbposv10", server, db, "sa", "sa", "880001", "true");
        Assert.StartsWith("ERROR:获取线上token失败：数据库中wxsf_privateSecretKey为空", ret);
    }

    [Fact]
    public void StockCountBackupsArePurgedOnceADay()
    {
        Exec("insert into t_im_check_init values('OLD', @p0, '1'), ('NEW', @p1, '1'), ('OPEN', @p0, '0')", DateTime.Now.AddDays(-90), DateTime.Now.AddDays(-30));
        Exec("insert into t_im_check_bak values('OLD', 'A', 1), ('NEW', 'A', 1), ('OPEN', 'A', 1)");
        Exec("insert into t_im_check_bak2 values('OLD', 'A', 1), ('NEW', 'A', 1)");
        var lib = new MainLib();
        lib.DeleteCheckBakData(server, db, "sa", "sa");
        Wait.Until(() => (int)Scalar("select count(1) from t_im_check_bak2 where sheet_no = 'OLD'") == 0, "the background job did not finish");
        Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), SysValue("delete_checkbak_work"));
        Assert.Equal(0, Scalar("select count(1) from t_im_check_bak where sheet_no = 'OLD'"));
        Assert.Equal(2, Scalar("select count(1) from t_im_check_bak"));

        // Today's run is done: a second call leaves new backup rows alone.
        Exec("insert into t_im_check_bak values('OLD', 'B', 1)");
        lib.DeleteCheckBakData(server, db, "sa", "sa");
        Thread.Sleep(3000);
        Assert.Equal(1, Scalar("select count(1) from t_im_check_bak where sheet_no = 'OLD'"));
    }
}
