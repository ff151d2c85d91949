using System;
using System.Collections.Generic;

namespace PubConsole.Gift
{
    /// <summary>
    /// 线上券 (扫码结果)
    /// </summary>
    public class DVResult
    {
        public string Id { get; set; }
        public bool allow_offline_promotion { get; set; } = true;
        public string branchtypes { get; set; }
        public string coupon_code { get; set; }
        public decimal discountmoney { get; set; }
        public douyin douyin { get; set; }
        public DateTime starttime { get; set; }
        public DateTime endtime { get; set; }
        public decimal fullmoney { get; set; }
        public string itembrandnos { get; set; }
        public string itemselected { get; set; }
        public string itemsingletypes { get; set; }
        public string itemtypes { get; set; }
        public int platform { get; set; }
        public string shopid { get; set; }
        public string voucherid { get; set; }
    }

    /// <summary>
    /// 抖音券信息
    /// </summary>
    public class douyin
    {
        public string code { get; set; }
    }

    /// <summary>
    /// 扫码结果: Code 1 走传统礼券流程, 0 时 Data 为线上券列表
    /// </summary>
    public class TempGiftData
    {
        public int Code { get; set; }
        public List<DVResult> Data { get; set; } = new List<DVResult>();
    }

    public class coupon
    {
        public int platform { get; set; }
        public decimal amount { get; set; }
        public string coupon_code { get; set; }
    }

    public class usecoupon
    {
        public string branchno { get; set; }
        public string cardid { get; set; }
        public string useorderno { get; set; }
        public List<coupon> coupon { get; set; }
    }

    public class usecoupondata
    {
        public usecoupon data { get; set; }
    }

    /// <summary>
    /// 核销结果
    /// </summary>
    public class Results2
    {
        public long id { get; set; }
    }
}
