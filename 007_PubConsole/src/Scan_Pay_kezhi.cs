using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Security.Policy;

namespace PubConsole
{
    /// <summary>
    /// 登录请求参数
    /// </summary>
    [Serializable]
    public class LoginParam
    {
        /// <summary>
        /// 手机号
        /// </summary>
        public string mobileNo { get; set; }
        /// <summary>
        /// 店铺id
        /// </summary>
        public string shopId { get; set; }
        /// <summary>
        /// 商户号
        /// </summary>
        public string merchantId { get; set; }
        /// <summary>
        /// 分析密钥
        /// </summary>
        public string keyt { get; set; }

        /// <summary>
        /// 终端号
        /// </summary>
        public string terminalNo { get; set; }
        /// <summary>
        /// 操作员号
        /// </summary>
        public string operId { get; set; }
    }

    /// <summary>
    /// 登录返回结果
    /// </summary>
    [Serializable]
    public class LoginResult
    {
        /// <summary>
        /// 会员适用信息
        /// </summary>
        public MemberKeZhi result { get; set; }

        /// <summary>
        /// 返回代码
        /// </summary>
        public int retCode { get; set; }

        /// <summary>
        /// 返回错误信息
        /// </summary>
        public string msg { get; set; }
    }

    /// <summary>
    /// 克脂卡支付会员信息
    /// </summary>
    [Serializable]
    public class MemberKeZhi {
        /// <summary>
        /// 会员Id
        /// </summary>
        public string memberId { get; set; }
        /// <summary>
        /// 会员手机号码
        /// </summary>
        public string mobileNo { get; set; }
        /// <summary>
        /// 会员姓名
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 会员生日
        /// </summary>
        public string birthday { get; set; }
        /// <summary>
        /// 会员积分
        /// </summary>
        public int integral { get; set; }
        /// <summary>
        /// 会员等级
        /// </summary>
        public string level { get; set; }

        /// <summary>
        /// 会员等级
        /// </summary>
        public string levelCode { get; set; }
        /// <summary>
        /// 会员折扣
        /// </summary>
        public double discount { get; set; }

        /// <summary>
        /// 克脂支付私钥
        /// </summary>
        public string payKey { get; set; }
        /// <summary>
        /// 会员价格类型
        /// </summary>
        public int price_type { get; set; }
        /// <summary>
        /// 销售方式
        /// </summary>
        public string sale_way { get; set; }

        /// <summary>
        /// 会员价
        /// </summary>
        public decimal PriceDiscount { get; set; }

        /// <summary>
        /// 是否折扣支付
        /// </summary>
        public string discountflag { get; set; }

        /// <summary>
        /// 参与的营销方案列表[涉及多商家业务，门店、商家端通过规则算价验证此营销方案是否有用]。
        /// </summary>
        public List<string> salesProjectList { get; set; }

    }
    /// <summary>
    /// 请求支付参数
    /// </summary>
    [Serializable]
    public class PayKeZhiParam {
        /// <summary>
        /// 商户号
        /// </summary>
        public string merchantId { get; set; }
        /// <summary>
        /// 店铺Id
        /// </summary>
        public string shopId { get; set; }
        /// <summary>
        /// 终端号
        /// </summary>
        public string terminalNo { get; set; }
        /// <summary>
        /// 商户私钥
        /// </summary>
        public string keyt { get; set; }
        /// <summary>
        /// 克脂支付私钥
        /// </summary>
        public string payKey { get; set; }
        /// <summary>
        /// 会员Id
        /// </summary>
        public string memberId { get; set; }
        /// <summary>
        /// 原价总金额
        /// </summary>
        public double tPrice { get; set; }
        /// <summary>
        /// 支付总金额
        /// </summary>
        public double payFee { get; set; }
        /// <summary>
        /// 商品列表
        /// </summary>
        public IList<Goods> goodsList { get; set; }

    }

    [Serializable]
    /// <summary>
    /// 商品列表
    /// </summary>
    public class Goods {
        /// <summary>
        /// 商品Id
        /// </summary>
        public string goodsId { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string goodsName { get; set; }

        /// <summary>
        /// 商品数量
        /// 最大值9999.999 
        /// 限制长度 9
        /// </summary>
        public double num { get; set; }
        /// <summary>
        /// 商品金额
        /// 最大值 999.99 
        /// 限制长度 6
        /// </summary>
        public double gPrice { get; set; }
        /// <summary>
        /// 品牌Id
        /// </summary>
        public string brandId { get; set; }
        /// <summary>
        /// 商品类型
        /// </summary>
        public string classsId { get; set; }
    }

    /// <summary>
    /// 返回Message
    /// </summary>
    [Serializable]
    public class PayKeZhiResult {
        /// <summary>
        /// 克之支付流水
        /// </summary>
        public string kzPaySeq { get; set; }
        /// <summary>
        /// 克脂支付私钥
        /// </summary>
        public string payKey { get; set; }
        /// <summary>
        /// 付款详细信息记录
        /// </summary>
        public IList<KeZhiPayDetails> payDetails { get; set; }
    }

    /// <summary>
    /// 付款详细信息
    /// </summary>
    [Serializable]
    public class KeZhiPayDetails {
        /// <summary>
        /// 支付方式
        /// </summary>
        public string payMode { get; set; }
        /// <summary>
        /// 支付金额
        /// </summary>
        public double fee { get; set; }

    }

    /// <summary>
    /// 传克脂的结算参数
    /// </summary>
    [Serializable]
    public class SettlementKeZhiParam {
        /// <summary>
        /// 商户号
        /// </summary>
        public string merchantId { get; set; }
        /// <summary>
        /// 店铺Id
        /// </summary>
        public string shopId { get; set; }
        /// <summary>
        /// 终端号
        /// </summary>
        public string terminalNo { get; set; }
        /// <summary>
        /// 商户私钥
        /// </summary>
        public string keyt { get; set; }
        /// <summary>
        /// 克脂支付私钥
        /// </summary>
        public string payKey { get; set; }
        /// <summary>
        /// 会员Id
        /// </summary>
        public string memberId { get; set; }
        /// <summary>
        /// 收银端交易流水
        /// </summary>
        public string paySeq { get; set; }
        /// <summary>
        /// 克脂支付流水
        /// </summary>
        public string kzPaySeq { get; set; }
        /// <summary>
        /// 原价总金额
        /// </summary>
        public double tPrice { get; set; }
        /// <summary>
        /// 应付款总金额
        /// </summary>
        public double kPrice { get; set; }
        /// <summary>
        /// Y: 下单成功
        /// N: 下单失败
        /// </summary>
        public string operFlg { get; set; }
        /// <summary>
        /// 商品列表
        /// </summary>
        public IList<Goods> goodsList { get; set; }
    }

    /// <summary>
    /// 结算返回结果
    /// </summary>
    [Serializable]
    public class SettlementResult {
        /// <summary>
        /// 0:100:失败
        /// 其他 msg 返回
        /// </summary>
        public string retCode { get; set; }
        /// <summary>
        /// 返回消息
        /// </summary>
        public string msg { get; set; }
    }

    /// <summary>
    /// 退款接口参数
    /// </summary>
    public class SaleReturnKeZhiParam {
        /// <summary>
        /// 商户号
        /// </summary>
        public string merchantId { get; set; }
        /// <summary>
        /// 店铺Id
        /// </summary>
        public string shopId { get; set; }
        /// <summary>
        /// 终端号
        /// </summary>
        public string terminalNo { get; set; }
        /// <summary>
        /// 商户私钥
        /// </summary>
        public string keyt { get; set; }
        /// <summary>
        /// 会员Id
        /// </summary>
        public string memberId { get; set; }
        /// <summary>
        /// 收银端交易流水
        /// </summary>
        public string paySeq { get; set; }
        /// <summary>
        /// 克脂支付流水
        /// </summary>
        public string kzPaySeq { get; set; }
        /// <summary>
        /// 应退款总金额
        /// </summary>
        public double repealFee { get; set; }
        /// <summary>
        /// 商品列表
        /// </summary>
        public IList<Goods> goodsList { set; get; }
    }
    /// <summary>
    /// 退款返回结果
    /// </summary>
    [Serializable]
    public class SaleReturnKeZhiResult
    {
        /// <summary>
        /// 0:100:失败
        /// 其他 msg 返回
        /// </summary>
        public string retCode { get; set; }
        /// <summary>
        /// 返回消息
        /// </summary>
        public string msg { get; set; }
    }
}
