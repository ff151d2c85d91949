using System.Collections.Generic;

namespace JALVINO.Mall.Service.Model.Web
{
    /// <summary>
    /// 服务返回：1000 成功，1001 密钥失效，2001 部分成功，2002 全部失败，2003 部分兑换失败
    /// </summary>
    public class ResponseBase
    {
        public int code { get; set; }
        public string message { get; set; }
    }

    public class RequestBase
    {
        public string shopId { get; set; }
        public long timestamp { get; set; }
    }

    /// <summary>
    /// 加密请求，data 为 AES 加密后的 Base64
    /// </summary>
    public class RequestData
    {
        public string shopId { get; set; }
        public string timestamp { get; set; }
        public string data { get; set; }
    }

    /// <summary>
    /// 增加抽奖次数
    /// </summary>
    public class LotteryTime
    {
        public string orderNo { get; set; }
        public string cardId { get; set; }
        public string openid { get; set; }
        public string shopId { get; set; }
        public string lotteryActivityId { get; set; }
        public int addTimes { get; set; }
    }

    public class AddLotteryTimeResponse : ResponseBase
    {
        /// <summary>
        /// 已成功的单号
        /// </summary>
        public List<string> data { get; set; }
    }

    /// <summary>
    /// 瓜分券
    /// </summary>
    public class CarveupVoucher
    {
        public string id { get; set; }
    }

    public class CarveupListResponse
    {
        /// <summary>
        /// 1:成功
        /// </summary>
        public int code { get; set; }
        public List<CarveupVoucher> data { get; set; }
    }

    /// <summary>
    /// 兑奖
    /// </summary>
    public class LExchangePrize : RequestBase
    {
        public long id { get; set; }
        public long lotteryActivityId { get; set; }
    }

    /// <summary>
    /// 奖励发放记录查询
    /// </summary>
    public class LRecordRequest : RequestBase
    {
        public int pageNumber { get; set; }
        public int pageSize { get; set; }
    }

    public class LRecordPageResponse : ResponseBase
    {
        public int total { get; set; }
        public List<LRecordIndex> records { get; set; }
    }

    public class LRecordIndex
    {
        public string orderNo { get; set; }
        public string cardId { get; set; }
        public string openid { get; set; }
        public string lotteryActivityId { get; set; }
        public int addTimes { get; set; }
        public string createdTime { get; set; }
        public string CreatedTimeString { get; set; }
    }

    /// <summary>
    /// 中奖记录查询
    /// </summary>
    public class WinningRecordRequest : RequestBase
    {
        public string activityAgg { get; set; }
        public string prizeItemAgg { get; set; }
        /// <summary>
        /// 1:已兑奖 2:未兑奖
        /// </summary>
        public int cashStatus { get; set; }
        public string userPhone { get; set; }
        public int pageNumber { get; set; }
        public int pageSize { get; set; }
    }

    public class WinningRecordPageResponse : ResponseBase
    {
        public int total { get; set; }
        public List<LWinningRecordIndex> records { get; set; }
    }

    public class LWinningRecordIndex
    {
        public string id { get; set; }
        public string lotteryActivityId { get; set; }
        public string cardId { get; set; }
        public string userPhone { get; set; }
        public string prizeItemName { get; set; }
        public string prizeValue { get; set; }
        public string createdTime { get; set; }
        public string cashTime { get; set; }
        /// <summary>
        /// 1:已兑奖 2:未兑奖
        /// </summary>
        public int cashStatus { get; set; }
        /// <summary>
        /// 1:门店自提 2:快递配送
        /// </summary>
        public int deliveryType { get; set; }
        public string receiverName { get; set; }
        public string receiverPhone { get; set; }
        public string receiverAddress { get; set; }

        public string CreatedTimeString { get; set; }
        public string CashTimeString { get; set; }
        public string CashStatusName
        {
            get { return cashStatus == 1 ? "已兑奖" : "未兑奖"; }
        }
        public string DeliveryTypeName
        {
            get { return deliveryType == 1 ? "门店自提" : (deliveryType == 2 ? "快递配送" : string.Empty); }
        }
        public string ReceiverInfo
        {
            get { return string.Join(" ", new string[] { receiverName, receiverPhone, receiverAddress }).Trim(); }
        }
    }

    /// <summary>
    /// 抽奖活动
    /// </summary>
    public class LotteryActivity
    {
        public string activityName { get; set; }
        public string activityAgg { get; set; }
        public List<LItem> prizeItems { get; set; }
    }

    /// <summary>
    /// 奖项
    /// </summary>
    public class LItem
    {
        public string name { get; set; }
        public string prizeItemAgg { get; set; }
    }

    public class LActivityResponse : ResponseBase
    {
        public List<LotteryActivity> data { get; set; }
    }
}
