/*
 * Queries one page of reward-distribution records from the lottery service. InnerInvoke stamps the
 * request with the configured shop ID and the current Unix timestamp, sends it through the
 * inherited InvokeService, and wraps the reply in an MInvokeResult. On code 1000, each record's
 * creation time is converted to a display string and the whole page becomes the result. Any other
 * code produces a failure message.
 */
using JALVINO.Mall.Service.Model.Web;
using JALVINO.Mall.Service.Util;
using JALVINO.Mall.Service.Model;
using System;

namespace JALVINO.Mall.Service.Service
{
    /// <summary>
    /// 查询奖励发放记录
    /// </summary>
    public class LRecordService : LotteryServiceV3
    {
        private const string _url = @"/vstore/lottery-service/offline/lottery/record/page";

        public override string UrlAddress
        {
            get { return _url; }
        }

        public LRecordService()
        {

        }

        protected override void CreateObject()
        {
            _log = new ULog("servicelog", "query");
        }

        protected override MInvokeResult InnerInvoke(object argument)
        {
            LRecordRequest request = (LRecordRequest)argument;
          
            // Shop ID and timestamp are overwritten here, so any values the caller set are
            // ignored.
            request.shopId = MSConfig.ShopId;
            request.timestamp = UData.GetUnixTimestamp();
            LRecordPageResponse response = this.InvokeService<LRecordPageResponse>(request);
            MInvokeResult result = new MInvokeResult();
            result.Code = response.code;
            // Only code 1000 counts as success. For any other code, Success stays false and Result
            // is left unset, but Code still carries the server's value.
            if (response.code == 1000)
            {
                if (response.records != null && response.records.Count > 0)
                {
                    foreach (var item in response.records)
                    {
                        item.CreatedTimeString = UData.GetDateTimeFromUnixTimestamp(item.createdTime);
                    }
                }
                result.Success = true;
                result.Result = response;
            }
            else
            {
                result.Message = string.Format("查询失败，错误码：{0}", result.Code);
                // When the server sends a message, it is appended on a new line after the error
                // code.
                if (!string.IsNullOrEmpty(response.message))
                {
                    result.Message += string.Format("，消息：{0}{1}", Environment.NewLine, response.message);
                }
            }
            return result;
        }
    }
}
