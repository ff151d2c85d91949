/*
 * Decides whether a paid order earns a prize and reports it to a remote lottery endpoint.
 * InnerInvoke takes an MOrder, obtains a LotteryDrawInfo from OnInvokePrepared, and picks a prize
 * either by order-amount thresholds or by matching an order item against configured items. A
 * newline-separated record of shop, open ID, draw, prize and count is DES-encrypted, hex-encoded
 * and POSTed. The JSON reply's ErrorNo becomes the result code. Null is returned whenever there is
 * nothing to send.
 */
using Newtonsoft.Json;
using JALVINO.Mall.Service.Model;
using JALVINO.Mall.Service.Model.BO;
using JALVINO.Mall.Service.Model.DB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web.Security;

namespace JALVINO.Mall.Service.Service
{
    /// <summary>
    /// 小票模式下的抽奖处理
    /// </summary>
    public class LotteryServiceV2 : MServiceBase
    {
        public override string UrlAddress
        {
            get
            {
                // The test or production address is chosen on every read. Each can be overridden
                // by a settings key, and otherwise falls back to a built-in address.
                if (MSConfig.IsTest)
                    return _test_url;
                return _pro_url;
            }
        }

        private static string _test_url { get { return MSConfig.Settings["LotteryV2TestUrl"] ?? @"http://store.lottery-host.example/OperAtion/T?operation=UpdateAwardVipNum"; } }
        private static string _pro_url { get { return MSConfig.Settings["LotteryV2ProUrl"] ?? @"http://shop.lottery-host.example/OperAtion/T?operation=UpdateAwardVipNum"; } }

        public LotteryServiceV2()
        {
            _log = new Util.ULog("servicelog", "lottery2");
        }

        protected override MInvokeResult InnerInvoke(object argument)
        {
            MOrder order = (MOrder)argument;
            // Orders without an open ID are skipped, and the caller gets null rather than a failed
            // result.
            if (string.IsNullOrEmpty(order.OpenId))
            {
                return null;
            }

            string openId = order.OpenId;
            decimal orderAmount = order.PayAmt;
            List<string> listItemNo = order.Items.Select(t => t.ItemNo).ToList();

            // The draw configuration comes from OnInvokePrepared; a null there ends the call with
            // null.
            object obj = OnInvokePrepared(null);
            if (obj == null)
            {
                return null;
            }

            LotteryDrawInfo config = (LotteryDrawInfo)obj;
            // -1 means no prize chosen yet. It is checked after both branches, so failing to match
            // yields null.
            long prize_id = -1;
            int prize_num = 0;

            //typeflag为1时为条件
            if (config.typeflag == "1")
            {
                if (config.Conditions.Count == 0)
                {
                    return null;
                }

                // Conditions are walked in order: each one the amount reaches overwrites the
                // choice, and the first one not reached stops the loop. This relies on ascending
                // amounts. Example: thresholds 50, 100 and 200 with an order of 150 pick the 100
                // tier, while an order of 30 picks nothing and returns null.
                for (int i = 0; i < config.Conditions.Count; i++)
                {
                    if (orderAmount < config.Conditions[i].Amount)
                    {
                        break;
                    }

                    prize_id = config.Conditions[i].AwardId;
                    prize_num = config.Conditions[i].Num;
                }
            }
            else
            {
                if (config.RefItems == null || config.RefItems.Count == 0)
                {
                    return null;
                }

                // In item mode, the first order item found among RefItems earns the draw's single
                // fixed award_id and num.
                foreach (var item in listItemNo)
                {
                    if (config.RefItems.Exists(t => t.item_no == item))
                    {
                        prize_id = config.award_id;
                        prize_num = config.num;
                        break;
                    }
                }
            }
            if (prize_id == -1)
            {
                return null;
            }

            // Fields are told apart only by position: shop ID, an empty field, open ID, draw id,
            // prize ID, prize count. Their order must not change.
            string data = string.Format("{0}\n{1}\n{2}\n{3}\n{4}\n{5}", MSConfig.ShopId, string.Empty, openId, config.id, prize_id, prize_num);
            var result = UploadString(data);
            MInvokeResult r = new MInvokeResult();
            r.Code = result.ErrorNo;
            // A non-zero ErrorNo is a failure, and a missing ErrorInfo becomes an empty message.
            if (result.ErrorNo != 0)
            {
                r.Message = result.ErrorInfo ?? string.Empty;
            }
            else
            {
                r.Success = true;
            }
            return r;
        }

        private ResponseData UploadString(string data)
        {
            // The encrypted hex text is POSTed as UTF-8 and the reply is parsed as JSON into
            // ResponseData. Network or parse exceptions propagate to the caller.
            using (var client = new WebClient())
            {
                client.Headers["Content-Type"] = "application/text";
                client.Encoding = System.Text.Encoding.UTF8;

                string encrypted = Encrypt(data);
                string jsonresult = client.UploadString(this.UrlAddress, "POST", encrypted);
                return JsonConvert.DeserializeObject<ResponseData>(jsonresult);
            }
        }

        /// <summary>
        /// DES加密字符串
        /// </summary>
        /// <param name="data">加密数据</param>
        /// <returns>加密结果</returns>
        private string Encrypt(string data)
        {
            return Encrypt(data, "YOUR_DES_KEY");
        }

        private string Encrypt(string Text, string sKey)
        {
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            {
                byte[] inputByteArray = Encoding.Default.GetBytes(Text);
                // Key and IV are both the first 8 characters of the uppercase hex MD5 of the key
                // string, which gives the 8 bytes DES requires, and they are identical.
                des.Key = Encoding.ASCII.GetBytes(FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5").Substring(0, 8));
                des.IV = Encoding.ASCII.GetBytes(FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5").Substring(0, 8));
                using (MemoryStream ms = new MemoryStream())
                using (CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    cs.Write(inputByteArray, 0, inputByteArray.Length);
                    cs.FlushFinalBlock();
                    StringBuilder ret = new StringBuilder();
                    // Each ciphertext byte becomes two uppercase hex digits, e.g. 0x0A becomes
                    // "0A", so the output length is twice the ciphertext length.
                    foreach (byte b in ms.ToArray())
                    {
                        ret.AppendFormat("{0:X2}", b);
                    }
                    return ret.ToString();
                }
            }
        }

        /// <summary>
        /// Shape of the endpoint's JSON reply; only ErrorNo and ErrorInfo are read.
        /// </summary>
        private class ResponseData
        {
            public int ErrorNo { get; set; }

            public string ErrorInfo { get; set; }

            public string Data { get; set; }
        }
    }
}
