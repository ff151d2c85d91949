/*
 * Sends a batch of prize-exchange records through the inherited encrypted lottery request pipeline
 * and turns the reply code into a result message. InnerInvoke stamps every record with the
 * configured shop id and one shared timestamp, then InvokeService posts the whole list to the path
 * returned by UrlAddress.
 */
using System;
using System.Collections.Generic;
using JALVINO.Mall.Service.Model;
using JALVINO.Mall.Service.Model.Web;
using JALVINO.Mall.Service.Util;

namespace JALVINO.Mall.Service.Service
{
    public class BatchExchangePrizeService : LotteryServiceV3
    {
        private const string _url = "/vstore/lottery-service/offline/winning/record/batchExchangePrize";

        public override string UrlAddress
        {
            get
            {
                return _url;
            }
        }

        protected override MInvokeResult InnerInvoke(object argument)
        {
            // The argument must be a List<LExchangePrize>, or the cast throws
            // InvalidCastException; an empty list is still posted.
            var list = (List<LExchangePrize>)argument;
            long timestamp = UData.GetUnixTimestamp();
            foreach(var item in list)
            {
                item.shopId = MSConfig.ShopId;
                item.timestamp = timestamp;
            }
            ResponseBase response = InvokeService<ResponseBase>(list);
            MInvokeResult mInvo = new MInvokeResult();
            mInvo.Code = response.code;
            // 1000 is the only success code. 2003 reports a partial failure and any other code a
            // full failure, both with the code and, when present, the server message on a new
            // line. Result is never set.
            if(response.code == 1000)
            {
                mInvo.Success = true;
                mInvo.Message = "操作成功";
            }
            else if(response.code == 2003)
            {
                mInvo.Message = string.Format("部分奖品兑换失败，错误码：{0}", response.code);
                if(!string.IsNullOrEmpty(response.message))
                {
                    mInvo.Message += string.Format("，消息：{0}{1}",Environment.NewLine, response.message);
                }
            }
            else
            {
                mInvo.Message = string.Format("兑换失败，错误码：{0}", response.code);
                if (!string.IsNullOrEmpty(response.message))
                {
                    mInvo.Message += string.Format("，消息：{0}{1}", Environment.NewLine, response.message);
                }
            }
            return mInvo;
        }
    }
}
