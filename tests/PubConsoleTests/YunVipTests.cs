using System;
using System.IO;
using HttpStandIn;
using PubConsole;
using PubConsole.YunVip;
using Xunit;
using Shared;

namespace PubConsoleTests
{
    /// <summary>Cloud members through YunVipBll against the cloud-member routes of the HTTP stand-in (AES bodies).</summary>
    [Collection("SpContext")]
    public class YunVipTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "yunviptests" + Guid.NewGuid().ToString("N"));
        readonly StandInServer _http;
        readonly YunParm _old = SpContext.GetMcContext().YunParam;

        public YunVipTests()
        {
            string data = Path.Combine(_dir, "yunvip");
            Directory.CreateDirectory(Path.Combine(data, "cards"));
            File.WriteAllText(Path.Combine(data, "merchants.json"), "{\"1001\":{\"key\":\"0123456789abcdef\",\"iv\":\"fedcba9876543210\"}}");
            File.WriteAllText(Path.Combine(data, "levels.json"), "{\"L1\":{\"levelNo\":\"L1\",\"scoredAbility\":1,\"financeAbility\":1}}");
            File.WriteAllText(Path.Combine(data, "cards", "V001.json"), @"{
  ""card"": {""cardNo"":""V001"",""levelNo"":""L1"",""status"":1,""branchNo"":""000"",""memberMobile"":""13800000000"",""startDate"":""1700000000000"",
             ""memberInfo"":{""memberName"":""Tom"",""memberSex"":1,""birthFlag"":1}},
  ""finance"": {""cardNo"":""V001"",""branchNo"":""000"",""balance"":10000,""rechargeBalance"":10000,""rebateBalance"":0,""consumeAmount"":0},
  ""scored"": {""cardNo"":""V001"",""surplusScore"":100,""accruedScore"":100,""haveUsedScore"":0}
}");
            _http = StandInServer.Start(Ports.Free(), _dir);
            // what PromManager.Init sets up (InitYunParam): the till's branch and operator, the merchant from the system parameters
            SpContext.GetMcContext().YunParam = new YunParm
            {
                BranchNo = "000", OperId = "1001", ProductId = "pos", AppDir = _dir,
                YunMerchantId = 1001, YunMerchantKey = "0123456789abcdef", YunSecretOffset = "fedcba9876543210", YunVipUrl = _http.BaseUrl.TrimEnd('/')
            };
        }

        public void Dispose()
        {
            SpContext.GetMcContext().YunParam = _old;
            _http.Dispose();
        }

        [Fact]
        public void Member_IsFoundWithItsAccounts()
        {
            t_zt_vip_info vip = new YunVipBll().GetVipInfoMod("V001");
            Assert.Equal("Tom", vip.vip_name);
            Assert.Equal("男", vip.vip_sex);
            Assert.Equal("0", vip.status);
            Assert.Equal("1", vip.acc_flag);
            Assert.Equal(100m, vip.residual_amt);
            Assert.Equal(100m, vip.acc_integral);
            Assert.Null(new YunVipBll().GetVipInfoMod("NONE"));
        }

        [Fact]
        public void Member_WhoseCardTypeIsGoneIsFoundWithoutAccountFlags()
        {
            File.WriteAllText(Path.Combine(_dir, "yunvip", "cards", "V002.json"),
                @"{""card"": {""cardNo"":""V002"",""levelNo"":""L9"",""status"":1,""branchNo"":""000"",""startDate"":""1700000000000"",""memberInfo"":{""memberName"":""Ann""}}}");
            t_zt_vip_info vip = new YunVipBll().GetVipInfoMod("V002");
            Assert.Equal("Ann", vip.vip_name);
            Assert.Equal("0", vip.acc_flag);
            Assert.Equal("0", vip.saving_flag);
        }

        [Fact]
        public void PointsOrder_IsAddedAndAnOverdrawIsRefused()
        {
            YunVipBll bll = new YunVipBll();
            Assert.Equal(1000, bll.VipAddAcc(new t_zt_vip_acc_flow { vip_no = "V001", acc_num = 20, oper_type = "1", oper_id = "1001", memo = "sale" }).returnCode);
            Assert.Equal(120m, bll.GetVipInfoMod("V001").acc_integral);

            ReVipItfcResult<string> refused = bll.VipAddAcc(new t_zt_vip_acc_flow { vip_no = "V001", acc_num = 500, oper_type = "4", oper_id = "1001" });
            Assert.Equal(2002, refused.returnCode);
            Assert.StartsWith("写入积分信息失败", refused.message);
        }

        [Fact]
        public void FinanceOrder_PaysInCentsAndTheSignatureIsChecked()
        {
            YunVipBll bll = new YunVipBll();
            ReVipItfcResult<string> paid = bll.SavVipPOSPay("V001", "000", "O1", 12.34m, 12.34m, "1001", null);
            Assert.True(paid.returnCode == 1000, paid.message);
            Assert.Equal(87.66m, bll.GetVipInfoMod("V001").residual_amt);

            // the service answers a repeated order with its own code, passed on unchanged
            Assert.Equal(2003, bll.CardSmallAmtByRMB("V001", "O1", 5m, CardSmallAmtType.Pay, "1001", "oper").returnCode);

            // a reply signed with another key fails the check
            File.WriteAllText(Path.Combine(_dir, "yunvip", "merchants.json"), "{\"1001\":{\"key\":\"0123456789abcdef\",\"iv\":\"fedcba9876543210\",\"signKey\":\"other\"}}");
            ReVipInfoDTO forged = bll.CardSmallAmtByRMB("V001", "O2", 5m, CardSmallAmtType.Pay, "1001", "oper");
            Assert.Equal(401, forged.returnCode);
        }

        /// <summary>The string MD5 extension hashes the UTF-8 bytes, upper-case hex, as the member signature (GetMD5) does.</summary>
        [Fact]
        public void MD5_OfChineseTextIsThatOfItsUtf8Bytes()
        {
            Assert.Equal("252CAAF2132528F3632FD3A0D8DADA38", "促销".MD5());
            Assert.Equal("9AACC1C5C22B23A1DA7BA01D66CAC7ED", "特价".MD5());
        }
    }
}
