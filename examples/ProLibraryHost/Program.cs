// Plays the host that calls ProLibrary.MainLib (through COM there, directly here). One job per run:
//   ProLibraryHost qr <appDir> <branchNo> <posId> <dogId> [onlineGet]   QR login image (onlineGet 0: an unexpired one
//       from pubProm.ini is reused; default 1), then polls the scan result
//   ProLibraryHost dogqr <dogId> <initFile>                    dongle QR image beside the exe
//   ProLibraryHost appid <server> <db> <user> <pass> <shopid>  pay-as-member appids (test services)
//   ProLibraryHost wxsave <server> <db> <user> <pass> <guid> <dogid>
//   ProLibraryHost boss <server> <db> <user> <pass> <guid> <dogid> <appDir> <initFile>
//   ProLibraryHost microshop <server> <db> <user> <pass> <shopid>
//   ProLibraryHost purge <server> <db> <user> <pass>
// The background jobs get 10 seconds before the host ends; they write their log under Log\.
using System;
using System.Threading;
using ProLibrary;

class Program
{
    static void Main(string[] a)
    {
        var lib = new MainLib();
        switch (a[0])
        {
            case "qr":
                Console.WriteLine(lib.GetQrCodeImage(a[1], "pos", a[2], a[3], a[4], "1", a.Length > 5 ? a[5] : "1"));
                for (int i = 0; i < 20; i++)
                {
                    string ret = lib.LoopRet(a[2], "1001", "oper");
                    Console.WriteLine(ret);
                    if (ret.Contains("openId")) break;
                    Thread.Sleep(3000);
                }
                return;
            case "dogqr":
                lib.CreateDogQr("doginfo.jpg", a[1], a[2]);
                return;
            case "appid":
                Console.WriteLine(lib.GetWxShopAppid("hbposv10", a[1], a[2], a[3], a[4], a[5], "true"));
                return;
            case "wxsave":
                lib.WXSaveQRCodeRequest(a[1], a[2], a[3], a[4], "true", a[5], a[6]);
                break;
            case "boss":
                lib.CheckBossHelpShopUpgrade(a[1], a[2], a[3], a[4], "true", a[5], a[6], a[7], a[8]);
                break;
            case "microshop":
                lib.WxShopQRCodeRequest(a[1], a[2], a[3], a[4], a[5], "true");
                break;
            case "purge":
                lib.DeleteCheckBakData(a[1], a[2], a[3], a[4]);
                break;
        }
        Thread.Sleep(10000);
    }
}
