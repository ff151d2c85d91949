/*
 * Describes an order sent out for scan-to-invoice issue, and the reply to it. saveScanTemp carries
 * seller, buyer, staff and flag values plus a detail list of saveScanTempDetail goods lines. The
 * reply, saveScanTempResult, adds one saveScanResult holding a single URL to the code/describe
 * pair it inherits from resultTemp. Every value is a string, money and rates included, so parsing
 * and formatting stay with whoever fills or reads these objects. No member is checked or given a
 * default here.
 */
using System.Collections.Generic;
using System.Web;

namespace PubConsole.Invoice
{
    /// <summary>
    /// detail starts null, so create the list before adding lines. Nothing here ties orderTotal to
    /// the lines: with two lines of "56.50" each, the caller has to parse both, add them and write
    /// "113.00" itself, since joining the strings would give "56.5056.50". Flags such as
    /// buyerInfoEditAble, productOilFlag and listFlag are text, so "1" and 1 are not
    /// interchangeable.
    /// </summary>
    public class saveScanTemp
    {
        /// <summary>
        /// 商品单号
        /// </summary>
        public string orderNo { get; set; }
        /// <summary>
        /// 销方税号
        /// </summary>
        public string salerTaxNum { get; set; }
        /// <summary>
        /// 销方地址
        /// </summary>
        public string salerAddress { get; set; }
        /// <summary>
        /// 销方电话
        /// </summary>
        public string salerTel { get; set; }
        /// <summary>
        /// 销方银行账户
        /// </summary>
        public string salerAccount { get; set; }
        /// <summary>
        /// 开票人ID
        /// </summary>
        public string clerkId { get; set; }
        /// <summary>
        /// 开票点ID
        /// </summary>
        public string departmentId { get; set; }
        /// <summary>
        /// 开票人
        /// </summary>
        public string clerk { get; set; }
        /// <summary>
        /// 收款人
        /// </summary>
        public string payee { get; set; }
        /// <summary>
        /// 复核人(审核人)
        /// </summary>
        public string checker { get; set; }
        /// <summary>
        /// 开票日期，非必填
        /// </summary>
        public string invoiceDate { get; set; }
        /// <summary>
        /// 价税合计
        /// </summary>
        public string orderTotal { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }
        /// <summary>
        /// 购方名称【个人：姓名；单位：名称】
        /// </summary>
        public string buyerName { get; set; }
        /// <summary>
        /// 购方税号
        /// </summary>
        public string buyerTaxNum { get; set; }
        /// <summary>
        /// 购方银行账户
        /// </summary>
        public string buyerAccount { get; set; }
        /// <summary>
        /// 购方邮箱
        /// </summary>
        public string notifyEmail { get; set; }
        /// <summary>
        /// 购方电话
        /// </summary>
        public string buyerTel { get; set; }
        /// <summary>
        /// 购方地址
        /// </summary>
        public string buyerAddress { get; set; }
        /// <summary>
        /// 购方手机
        /// </summary>
        public string notifyPhone { get; set; }
        /// <summary>
        /// 客户购方信息修改标志，1:允许；0不允许
        /// </summary>
        public string buyerInfoEditAble { get; set; }
        /// <summary>
        /// 成品油标识，0：非成品油 1：成品油
        /// </summary>
        public string productOilFlag { get; set; }
        /// <summary>
        /// 清单标识0：非商品清单，1：商品清单
        /// </summary>
        public string listFlag { get; set; }
        /// <summary>
        /// 清单项目名称
        /// </summary>
        public string listName { get; set; }
        /// <summary>
        /// 异常回调URL
        /// </summary>
        public string callBackUrl { get; set; }
        /// <summary>
        /// 发票行性质默认为0，0：正常行  1：折扣行 2：被折扣行
        /// </summary>
        public string invoiceLine { get; set; }
        /// <summary>
        /// 商品列表
        /// </summary>
        public List<saveScanTempDetail> detail { get; set; }
    }
    /// <summary>
    /// Each goods line is plain text. When a decimal is turned into one of these strings with
    /// ToString(), the current culture decides the decimal separator, so 0.13 can come out as
    /// "0,13" on a machine set to a comma-decimal culture. Quantities, prices and amounts are all
    /// written the same way.
    /// </summary>
    public class saveScanTempDetail
    {
        /// <summary>
        /// 商品名称
        /// </summary>
        public string goodsName { get; set; }
        /// <summary>
        /// 规格型号
        /// </summary>
        public string specType { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string unit { get; set; }
        /// <summary>
        /// 数量/若数量为空金额不为0时系统将默认为1
        /// #说明: 零税率为true、不征税、免税 时此项必填
        /// </summary>
        public string num { get; set; }
        /// <summary>
        /// 不含税单价
        /// #说明: 不含税单价开票时保留小数点后六位，行金额差异较大时自动尾差调整
        /// </summary>
        public string price { get; set; }
        /// <summary>
        /// 商品编码
        /// </summary>
        public string goodsCode { get; set; }
        /// <summary>
        /// 优惠政策标识 1：享受优惠政策，0：不享受优惠政策
        /// PS: 免费、0%征收以外的税率请传入 0
        /// </summary>
        public string favouredPolicyFlag { get; set; }
        /// <summary>
        /// 优惠政策名称 当favouredPolicyFlag为1时，favouredPolicyName可自定义，
        /// 其他情况下，请传入国家税务总局规定的优惠政策名称，长度不得超过50个字符
        /// </summary>
        public string favouredPolicyName { get; set; }
        /// <summary>
        /// 零税率标识  优惠政策为VAT_ZERO时，必须为空.
        /// 非空时： 0 普通零税率 1 免税 2 不征增值税 3 全额退税
        /// </summary>
        public string zeroRateFlag { get; set; }
        /// <summary>
        /// 税率【必填】
        /// #格式: 小数
        /// #举例: 0.13 表示 13%
        /// PS: 当0%征税时，zeroRateFlag传0，未享受优惠政策，不然味味味与到版本报错
        /// #说明: 税率为小数，精确到千分位，其中0.03，享受优惠政策减按1%征收
        /// </summary>
        public string taxRate { get; set; }
        /// <summary>
        /// 折扣率
        /// #格式: 小数(无单位)
        /// #举例: 0.1 表示 10%
        /// #说明: 零税率为true、不征税、免税 时此项选填
        /// </summary>
        public string zke { get; set; }
        /// <summary>
        /// 扣除额(差额征收开票扣除额)
        /// #格式: 小数
        /// #说明: 零税率为true、不征税、免税 时此项必填
        /// </summary>
        public string deduction { get; set; }
        /// <summary>
        /// 含税金额/若数量、金额为为 则都按0处理
        /// #说明: 零税率为true、不征税、免税 时此项必填
        /// 公式: (含税金额 - 折扣金额) / ( 1 + 税率 ) * 税率 + 不含税金额 = 合计税额
        /// </summary>
        public string taxIncludedAmount { get; set; }
    }

    /// <summary>
    /// Holds only the returned URL, and saveScanTempResult is the only type here that carries it.
    /// </summary>
    public class saveScanResult
    {
        /// <summary>
        /// 扫码开票url
        /// </summary>
        public string ewmUrl { get; set; }
    }
    /// <summary>
    /// Shared reply envelope: saveScanTempResult, queryInvoiceTempResult and
    /// invoiceCancellationTempResult inherit code and describe, and each adds its own typed result.
    /// code is a string, so it is compared as text; for example "0201" and "201" differ.
    /// </summary>
    public class resultTemp
    {
        /// <summary>
        /// 返回值
        /// </summary>
        public string code { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        public string describe { get; set; }
    }

    /// <summary>
    /// result stays null when the reply carries no result value, so check it before reading ewmUrl.
    /// </summary>
    public class saveScanTempResult : resultTemp
    {
        /// <summary>
        /// 结果集
        /// </summary>
        public saveScanResult result { get; set; }
    }
}
