/*
 * Awards lottery draws for paid orders and sends them to a remote lottery service; its
 * InvokeService pipeline also serves subclasses, which supply their own UrlAddress. InnerInvoke,
 * locked on the static cache list, reads the pay-reward configuration, picks a prize tier in
 * GetPostData, sends any carve-up vouchers, then posts the draw. Draws the service does not fully
 * accept are cached and passed to OnInvokeCompleted as RewardLose rows, which CompleteWorking
 * stores; Upload resends RewardLose rows and records an upload flag. InvokeService encrypts each
 * payload with AES and, on code 1001, retries once if reloading changed the key or IV.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JALVINO.Mall.Service.Model;
using JALVINO.Mall.Service.Util;
using JALVINO.Mall.Service.Model.BO;
using JALVINO.Mall.Service.Model.DB;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using JALVINO.Mall.Service.Model.Web;
using System.Net;
using System.Security.Cryptography;
using System.IO;

namespace JALVINO.Mall.Service.Service
{
    public class LotteryServiceV3 : MServiceBase
    {
        #region Member

        /// <summary>
        /// Both base addresses are read from configuration on every access and fall back to a
        /// built-in default when the setting is missing. InvokeService, GetCarveupList and
        /// SendCarveup choose between them with MSConfig.IsTest.
        /// </summary>
        protected static string _test_base { get { return MSConfig.Settings["LotteryTestBase"] ?? "https://teststore.example"; } }
        protected static string _pro_base { get { return MSConfig.Settings["LotteryProBase"] ?? "https://shop.example"; } }
        private const string _url = "/vstore/lottery-service/offline/lottery/payreward/addLotteryTime";

        /// <summary>
        /// Shared by every instance and used as the lock object in InnerInvoke, so concurrent
        /// invocations run one at a time. Entries are only appended, and only when EnableCache is
        /// set.
        /// </summary>
        protected static List<LotteryTime> _cacheList = new List<LotteryTime>();

        #endregion

        #region Event

        /// <summary>
        /// Supplies fresh parameters to ReloadServiceParam. It is raised with a null argument, and
        /// with several subscribers only the last handler's list is used, as with any multicast
        /// delegate.
        /// </summary>
        public event Func<object, List<MParam>> ParamLoad;

        #endregion

        public bool EnableCache
        {
            get;
            set;
        }
        /// <summary>
        /// When true, InnerInvoke logs the payload instead of posting it, and the draw goes
        /// straight to the cache and to the RewardLose rows.
        /// </summary>
        public bool SkipInvoke 
        {
            get;
            set;
        }

        public override string UrlAddress
        {
            get
            {
                return _url;
            }
        }

        public LotteryServiceV3()
        {
            this.EnableCache = true;
        }

        protected override void CreateObject()
        {
            _log = new ULog(new string[] { "servicelog", "lottery3" });
            _log.Enable = true;
        }

        /// <summary>
        /// Redirects logging to a caller-chosen directory under servicelog; a null or empty
        /// fileName keeps the log's default file name.
        /// </summary>
        public override void CreateLog(string directoryName, string fileName)
        {
            _log = new ULog(new string[] { "servicelog", directoryName });
            if (!string.IsNullOrEmpty(fileName))
            {
                _log.FileName = fileName;
            }
            _log.Enable = true;
        }

        protected override MInvokeResult InnerInvoke(object argument)
        {
            // Locking the static list serializes every invocation across all instances, including
            // the remote calls made inside the lock.
            lock(_cacheList)
            {
                // A null configuration means no reward is set up, so the log is marked invalid and
                // null is returned before any remote call.
                var info = this.OnInvokePrepared(null);
                if(info == null)
                {
                    _log.Invalid = true;
                    return null;
                }
                var order = (MOrder)argument;
                PayReward reward = (PayReward)info;
                // The reward's value holds a JSON list of conditions, which GetPostData needs for
                // condition types 2 to 4.
                if (!string.IsNullOrEmpty(reward.value))
                {
                    reward.Conditions = this.OnDeserializeObjectCompleted<List<RewardCondition>>(reward.value);
                }

                LotteryTime data = this.GetPostData(reward, order);
                // Null here means the order met no condition or reached no prize tier, so nothing
                // is awarded and no vouchers are sent.
                if (data == null)
                {
                    _log.Invalid = true;
                    return null;
                }

                // Vouchers are sent before the draw is posted. Failures in either voucher call are
                // only logged, so they never stop the draw.
                List<CarveupVoucher> list = this.GetCarveupList();
                if(list != null && list.Count > 0)
                {
                    this.SendCarveup(order, list);
                }
                List<LotteryTime> listData = new List<LotteryTime>();
                listData.Add(data);

                MInvokeResult result = new MInvokeResult();
                if (!this.SkipInvoke)
                {
                    // InvokeWithFailure empties the list when the service accepts everything, so
                    // an empty list means nothing is left to cache or record.
                    result = this.InvokeWithFailure(listData);
                    if (listData.Count == 0)
                    {
                        return result;
                    }
                }
                else
                {
                    _log.AppendDTLine("skip=>{0}{1}",Environment.NewLine, this.OnSerializeObjectCompleted(listData));
                }
                // Anything still in the list here, whether rejected, partly rejected or skipped,
                // is cached and turned into RewardLose rows that are passed to OnInvokeCompleted.
                if (this.EnableCache)
                {
                    _cacheList.AddRange(listData);
                }
                List<RewardLose> lose = new List<RewardLose>();
                foreach (LotteryTime time in listData)
                {
                    var m = new RewardLose();
                    m.flow_no = time.orderNo;
                    m.card_id = time.cardId;
                    m.branch_no = MSConfig.BranchNo;
                    m.lottery_activity_id = UData.TryParseLong(time.lotteryActivityId);
                    m.git_value = time.addTimes;
                    // Each row records the whole order's pay amount, not the matched amount that
                    // was used to pick the tier.
                    m.order_amount = order.PayAmt;
                    lose.Add(m);
                }
                this.OnInvokeCompleted(lose);
                return result;
            }
        }

        #region 域

        /// <summary>
        /// Picks the lottery award for an order. condition_type 1 counts the whole pay amount; 2
        /// sums items whose ItemNo equals a condition no; 3 and 4 sum items whose ClsNo or BrandNo
        /// starts with a condition no; all comparisons ignore case. Types 2 to 4 need a non-empty
        /// Conditions list, and any other type never matches, so null is returned.
        /// </summary>
        protected LotteryTime GetPostData(PayReward info,MOrder order)
        {
            bool match = false;
            decimal tpamt = 0;
            switch (info.condition_type)
            {
                case 1:
                    {
                        match = true;
                        tpamt = order.PayAmt;
                    }
                    break;
                case 2:
                    {
                        if (info.Conditions == null ||info.Conditions.Count == 0)
                        {
                            return null;
                        }
                        foreach (var item in order.Items)
                        {
                            if (info.Conditions.Exists(c=>c.no.Equals(item.ItemNo,StringComparison.CurrentCultureIgnoreCase)))
                            {
                                match = true;
                                tpamt += item.Amount;
                            }
                        }
                    }
                    break;
                case 3:
                    {
                        if (info.Conditions == null || info.Conditions.Count == 0)
                        {
                            return null;
                        }
                        foreach (var item in order.Items)
                        {
                            if (info.Conditions.Exists(c => item.ClsNo.StartsWith(c.no, StringComparison.CurrentCultureIgnoreCase)))
                            {
                                match = true;
                                tpamt += item.Amount;
                            }
                        }
                    }
                    break;
                case 4:
                    {
                        if (info.Conditions == null || info.Conditions.Count == 0)
                        {
                            return null;
                        }
                        foreach (var item in order.Items)
                        {
                            if (info.Conditions.Exists(c => item.BrandNo.StartsWith(c.no, StringComparison.CurrentCultureIgnoreCase)))
                            {
                                match = true;
                                tpamt += item.Amount;
                            }
                        }
                    }
                    break;
            }
            if(!match)
            {
                return null;
            }
            // The matched amount is converted to cents and truncated, so 123.456 becomes 12345,
            // for comparison with each tier's order_amount. An amount too large for int throws
            // OverflowException.
            int amt = (int)(tpamt * 100);

            // The chosen tier has the highest order_amount not above amt. Ties go to the larger
            // git_value, and exact duplicates keep the earlier tier. With amt 5000 and tiers
            // 3000/1, 5000/2, 5000/3 and 8000/5 (threshold/git_value), the 5000/3 tier wins.
            PrizeItem bestItem = null;
            if(info.PrizeItems != null)
            {
                foreach(var item in info.PrizeItems)
                {
                    if(amt >= item.order_amount)
                    {
                        if (bestItem == null)
                        {
                            bestItem = item;
                            continue;
                        }
                        if (item.order_amount > bestItem.order_amount)
                        {
                            bestItem = item;
                            continue;
                        }
                        if(item.order_amount == bestItem.order_amount && item.git_value > bestItem.git_value)
                        {
                            bestItem = item;
                            continue;
                        }
                    }
                }
            }
            if(bestItem == null)
            {
                return null;
            }
            LotteryTime data = new LotteryTime();
            data.orderNo = order.FlowNo;
            data.cardId = order.CardId;
            data.openid = order.OpenId;
            data.shopId = MSConfig.ShopId;
            data.lotteryActivityId = bestItem.lottery_activity_id.ToString();
            data.addTimes = bestItem.git_value;
            return data;

        }
        /// <summary>
        /// Posts draws during normal invocation and trims listData to what still has to be kept.
        /// Code 1000 clears it and sets Success, 2001 removes every order listed in response.data,
        /// and 2002 or any other code leaves it whole. Code and Message are not copied into the
        /// result.
        /// </summary>
        private MInvokeResult InvokeWithFailure(List<LotteryTime> listData)
        {
            MInvokeResult mInvo = new MInvokeResult();
            AddLotteryTimeResponse response = InvokeService<AddLotteryTimeResponse>(listData);
            switch (response.code)
            {
                case 1000:
                    listData.Clear();
                    mInvo.Success = true;
                    break;
                case 2001:
                    listData.RemoveAll(d => response.data.Contains(d.orderNo));
                    break;
                case 2002:
                    break;
            }
            return mInvo;
        }

        /// <summary>
        /// Used by InnerUpload, where Result becomes the upload flag. 1000 keeps all entries with
        /// flag 1, 2001 keeps only the orders listed in response.data with flag 1, 2002 keeps all
        /// entries with flag 2, and any other code clears the list so that nothing is recorded.
        /// </summary>
        protected MInvokeResult InvokeWithSuccess(List<LotteryTime> listData)
        {
            MInvokeResult mInvo = new MInvokeResult();
            AddLotteryTimeResponse response = InvokeService<AddLotteryTimeResponse>(listData);
            mInvo.Code = response.code;
            mInvo.Message = response.message ?? string.Empty;
            switch (response.code)
            {
                case 1000:
                    mInvo.Result = "1";
                    mInvo.Success = true;
                    break;
                case 2001://部分数据未成功
                    listData.RemoveAll(d => !response.data.Contains(d.orderNo));
                    mInvo.Result = "1";
                    break;
                case 2002://全部数据未上传成功
                    mInvo.Result = "2";
                    break;
                default:
                    listData.Clear();
                    mInvo.Result = string.Empty;
                    break;
            }
            return mInvo;
        }
        #endregion

        #region 服务

        /// <summary>
        /// Shared request pipeline for this class and its subclasses, which reach their own
        /// endpoint through the virtual UrlAddress. The payload is serialized, logged,
        /// AES-encrypted with the configured key and IV, wrapped with the shop id and a timestamp,
        /// and posted as JSON.
        /// </summary>
        protected T InvokeService<T>(object value) where T : ResponseBase, new()
        {
            string url = string.Empty;
            if (MSConfig.IsTest)
            {
                url = string.Format("{0}{1}", _test_base, UrlAddress);
            }
            else
            {
                url = string.Format("{0}{1}", _pro_base, UrlAddress);
            }
            RequestData request = new RequestData();
            request.shopId = MSConfig.ShopId;
            request.timestamp = UData.GetUnixTimestamp().ToString();
            T invoke;
            try
            {
                request.data = this.OnSerializeObjectCompleted(value);
                _log.AppendDTLine("data=>{0}{1}",Environment.NewLine, request.data);
                request.data = EncodeAES(request.data, MSConfig.PrivateKey, MSConfig.IV);
                string content = this.OnSerializeObjectCompleted(request);
                _log.AppendDTLine("request=>{0}{1}", Environment.NewLine, content);

                string res = this.PostData(content, url);
                _log.AppendDTLine("return=>{0}{1}", Environment.NewLine, res);

                invoke = this.OnDeserializeObjectCompleted<T>(res);
                // Code 1001 triggers one retry, and only when ReloadServiceParam reports a changed
                // key or IV. The payload is encrypted again and the timestamp renewed, so the
                // retry uses the new values.
                if (invoke.code == 1001 && ReloadServiceParam())
                {
                    request.timestamp = UData.GetUnixTimestamp().ToString();
                    request.data = this.OnSerializeObjectCompleted(value);
                    _log.AppendDTLine("data=>{0}{1}", Environment.NewLine, request.data);
                    request.data = EncodeAES(request.data, MSConfig.PrivateKey, MSConfig.IV);
                    content = this.OnSerializeObjectCompleted(request);
                    _log.AppendDTLine("request=>{0}{1}", Environment.NewLine, content);

                    res = this.PostData(content, url);
                    _log.AppendDTLine("return=>{0}{1}", Environment.NewLine, res);

                    invoke = this.OnDeserializeObjectCompleted<T>(res);
                }
            }
            catch(Exception ex)
            {
                _log.AppendDTLine(ex.Message);
                // Any failure in serialization, encryption, the HTTP call, parsing or parameter
                // reload yields a new T whose message is the exception text, so callers get a
                // response object instead of an exception.
                invoke = new T();
                invoke.message = ex.Message;
            }
            return invoke;
        }

        /// <summary>
        /// Exceptions from the POST, such as the WebException that WebClient raises for error
        /// statuses, propagate to the catch in InvokeService.
        /// </summary>
        private string PostData(string data,string address)
        {
            using (WebClient client = new WebClient())
            {
                client.Headers["Content-Type"] = "application/json";
                client.Encoding = Encoding.UTF8;//这句一定要加上，否则服务器返回的数据会是？
                string res = client.UploadString(address, "POST", data);
                return res;
            }
        }

        /// <summary>
        /// AES in CBC mode with PKCS7 padding, returned as Base64. Key and IV are the UTF-8 bytes
        /// of the strings. The IV must encode to exactly 16 bytes and the key to 16, 24 or 32
        /// bytes, or the assignment throws, which InvokeService catches.
        /// </summary>
        private string EncodeAES(string text, string key, string iv)
        {
            RijndaelManaged rijndaelCipher = new RijndaelManaged();
            rijndaelCipher.Mode = CipherMode.CBC;
            rijndaelCipher.Padding = PaddingMode.PKCS7;
            rijndaelCipher.KeySize = 128;
            rijndaelCipher.BlockSize = 128;

            var encryptKey = Encoding.UTF8.GetBytes(key);
            rijndaelCipher.Key = encryptKey;
            rijndaelCipher.IV = Encoding.UTF8.GetBytes(iv);
            ICryptoTransform transform = rijndaelCipher.CreateEncryptor();
            byte[] plainText = Encoding.UTF8.GetBytes(text);

            byte[] cipherBytes = transform.TransformFinalBlock(plainText, 0, plainText.Length);
            return Convert.ToBase64String(cipherBytes);
        }

        #endregion

        /// <summary>
        /// Returns true only if the key or IV actually changed, so InvokeService retries only when
        /// the retry can differ. With a ParamLoad handler, the two named entries update
        /// MSConfig.PrivateKey and MSConfig.IV, and a null or empty list gives false. Without a
        /// handler, the result comes from PosBiz.LoadSystemParam, or is false if the database is
        /// not initialized.
        /// </summary>
        protected bool ReloadServiceParam()
        {
            if(this.ParamLoad != null)
            {
                bool change = false;
                List<MParam> list = this.ParamLoad(null);
                if(list == null || list.Count == 0)
                {
                    return change;
                }
                string value;
                foreach(MParam item in list)
                {
                    value = item.Value.ToString();

                    if (item.Name.Equals("wxsf_privateSecretKey", StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (MSConfig.PrivateKey != value)
                        {
                            MSConfig.PrivateKey = value;
                            change = true;
                        }
                        continue;
                    }
                    if (item.Name.Equals("wxsf_privateSecretOffset", StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (MSConfig.IV != value)
                        {
                            MSConfig.IV = value;
                            change = true;
                        }
                        continue;
                    }
                }
                return change;
            }
            else
            {
                if(!IsDBInit)
                {
                    return false;
                }
                Business.PosBiz biz = this._business.Create<Business.PosBiz>();
                return biz.LoadSystemParam();
            }
        }

        #region override
        /// <summary>
        /// Loads the pay-reward configuration through LotteryV3Biz.
        /// </summary>
        protected override object PrepareWorking(object argument)
        {
            var biz = this._business.Create<Business.LotteryV3Biz>();
            return biz.GetPayRewardInfo();
        }
        /// <summary>
        /// Stores the RewardLose rows passed in. A null, empty or non-list argument stores nothing,
        /// and the result is true in every case.
        /// </summary>
        protected override bool CompleteWorking(object argument)
        {
            List<RewardLose> data = argument as List<RewardLose>;
            if (data == null || data.Count == 0)
            {
                return true;
            }
            var biz = _business.Create<Business.LotteryV3Biz>();
            biz.InsertRewardLoseData(data);
            return true;
        }
        #endregion

        #region Upload
        /// <summary>
        /// Entry point for resending RewardLose rows. It creates a database access object only if
        /// none exists, turns any exception into a failed result carrying the message, and always
        /// disposes the business object and flushes the log.
        /// </summary>
        public MInvokeResult Upload(List<RewardLose> list)
        {
            if (this._business == null)
            {
                this._business = new Business.DBAccess();
            }
            _log.AppendDTLine("==========Upload==========");
            try
            {
                return InnerUpload(list);
            }
            catch (Exception ex)
            {
                _log.AppendDTLine(ex.Message);
                this._log.Error(ex);
                return new MInvokeResult() { Message = ex.Message };
            }
            finally
            {
                this._business.Dispose();
                this._log.Write();
            }
        }
        /// <summary>
        /// Each row becomes a LotteryTime carrying the configured shop id. InvokeWithSuccess trims
        /// the list and sets Result, and the rows that are left are recorded again with upload_flag
        /// set to that Result.
        /// </summary>
        private MInvokeResult InnerUpload(List<RewardLose> list)
        {
            List<LotteryTime> data = new List<LotteryTime>();
            LotteryTime dtm;
            foreach(RewardLose item in list)
            {
                dtm = new LotteryTime();
                dtm.orderNo = item.flow_no;
                dtm.cardId = item.card_id;
                dtm.lotteryActivityId = item.lottery_activity_id.ToString();
                dtm.addTimes = item.git_value;
                dtm.shopId = MSConfig.ShopId;
                dtm.openid = item.openid;
                data.Add(dtm);
            }

            MInvokeResult mInvo = InvokeWithSuccess(data);
            if(data.Count == 0)
            {
                return mInvo;
            }

            List<RewardLose> listLose = new List<RewardLose>();
            RewardLose m;
            foreach (LotteryTime item in data)
            {
                m = new RewardLose();
                m.flow_no = item.orderNo;
                m.lottery_activity_id = UData.TryParseLong(item.lotteryActivityId);
                m.git_value = item.addTimes;
                // This is "1" for code 1000 or 2001 and "2" for 2002; any other code empties the
                // list, so the method returns before this loop.
                m.upload_flag = mInvo.Result.ToString();
                listLose.Add(m);
            }
            this.OnInvokeCompleted(listLose);
            return mInvo;
        }
        #endregion


        /// <summary>
        /// Fetches this shop's carve-up vouchers with a form POST, where shopid is appended to the
        /// query and also sent as the body. A reply of error, with quotes ignored, is only logged.
        /// Otherwise the quotes are trimmed, the JSON is parsed, and its data is used only when
        /// code is 1. Any exception is logged and null is returned.
        /// </summary>
        private List<CarveupVoucher> GetCarveupList()
        {
            List<CarveupVoucher> list = null;
            try
            {
                string msg = string.Empty;
                string url = string.Empty;
                string strUrl = "/OperAtion/C?operation=GetCarveupList";
                if (MSConfig.IsTest)
                {
                    url = string.Format("{0}{1}", _test_base, strUrl);
                }
                else
                {
                    url = string.Format("{0}{1}", _pro_base, strUrl);
                }
                string shopId = MSConfig.ShopId;
                string paras = string.Format("&shopid={0}", shopId);
                url += paras;
                this._log.AppendDTLine("GetCarveupList:request=>{0}{1}{2}", MSConfig.IsTest ? "测试环境" : "正式环境",
                    Environment.NewLine, paras);
                var httpRequest = (HttpWebRequest)WebRequest.Create(url);
                httpRequest.Method = "POST";
                httpRequest.ContentType = "application/x-www-form-urlencoded";
                ASCIIEncoding encoding = new ASCIIEncoding();
                byte[] param = encoding.GetBytes(paras);
                httpRequest.ContentLength = param.Length;

                string res = string.Empty;
                using (Stream stream = httpRequest.GetRequestStream())
                {
                    stream.Write(param, 0, param.Length);
                    stream.Close();
                    using (var webResponse = (HttpWebResponse)httpRequest.GetResponse())
                    using (var reader = new StreamReader(webResponse.GetResponseStream(), Encoding.UTF8))
                    {
                        res = reader.ReadToEnd();
                        reader.Close();
                    }
                }

                if (res.Replace("\"", "") == "error")
                {
                    msg = "处理失败,原因：服务错误!";
                    this._log.AppendDTLine("GetCarveupList:result=>{0}{1}", Environment.NewLine, msg + "[" + res + "]");
                }
                else
                {
                    msg = res.Trim('"');
                    this._log.AppendDTLine("GetCarveupList:result=>{0}{1}", Environment.NewLine, msg);
                    var response = this.OnDeserializeObjectCompleted<CarveupListResponse>(msg);
                    if (response.code == 1)
                    {
                        list = response.data;
                    }
                }
            }
            catch (Exception ex)
            {
                this._log.Error(ex);
            }
            return list;
        }

        /// <summary>
        /// Posts one request per voucher carrying shop, voucher, open id, card, order number and
        /// pay amount; replies are only logged. The try wraps the whole loop, so an exception on
        /// one voucher also skips the remaining ones.
        /// </summary>
        private void SendCarveup(MOrder order, List<CarveupVoucher> list)
        {
            try
            {
                string msg = string.Empty;
                string url = string.Empty;
                string strUrl = "/OperAtion/C?operation=SendCarveup";
                if (MSConfig.IsTest)
                {
                    url = string.Format("{0}{1}", _test_base, strUrl);
                }
                else
                {
                    url = string.Format("{0}{1}", _pro_base, strUrl);
                }
                string shopId = MSConfig.ShopId;
                string openId = order.OpenId;
                string cardId = order.CardId;
                string no = order.FlowNo;
                decimal amt = order.PayAmt;
                foreach (CarveupVoucher item in list)
                {
                    string paras = string.Format("&shopid={0}&carveup_id={1}&openid={2}&cardid={3}&orderno={4}&&amount={5}",
                        shopId,item.id,openId,cardId,no,amt);
                    string requestUrl = url + paras;
                    this._log.AppendDTLine("SendCarveup:request=>{0}{1}{2}", MSConfig.IsTest ? "测试环境" : "正式环境",
                        Environment.NewLine, paras);
                    var httpRequest = (HttpWebRequest)WebRequest.Create(requestUrl);
                    httpRequest.Method = "POST";
                    httpRequest.ContentType = "application/x-www-form-urlencoded";
                    ASCIIEncoding encoding = new ASCIIEncoding();
                    byte[] param = encoding.GetBytes(paras);
                    httpRequest.ContentLength = param.Length;

                    string res = string.Empty;
                    using (Stream stream = httpRequest.GetRequestStream())
                    {
                        stream.Write(param, 0, param.Length);
                        stream.Close();
                        using (var webResponse = (HttpWebResponse)httpRequest.GetResponse())
                        using (var reader = new StreamReader(webResponse.GetResponseStream(), Encoding.UTF8))
                        {
                            res = reader.ReadToEnd();
                            reader.Close();
                        }
                    }

                    if (res.Replace("\"", "") == "error")
                    {
                        msg = "处理失败,原因：服务错误!";
                        this._log.AppendDTLine("SendCarveup:result=>{0}{1}", Environment.NewLine, msg + "[" + res + "]");
                    }
                    else
                    {
                        msg = res.Trim('"');
                        this._log.AppendDTLine("SendCarveup:result=>{0}{1}", Environment.NewLine, msg);
                    }
                }
            }
            catch (Exception ex)
            {
                this._log.Error(ex);
            }
        }
    }
}
