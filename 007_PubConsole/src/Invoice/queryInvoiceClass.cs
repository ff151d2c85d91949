/*
 * Describes an invoice lookup and its detailed reply. queryInvoiceTemp names the invoices by two
 * string lists plus a text flag asking for detail. queryInvoiceTempResult wraps a list of
 * queryInvoiceResult in the code/describe envelope. Each result nests a list of invoiceItemsDetail
 * lines and single vehicleInfoDetail, secondHandCarInfoDetail and additionalElementListDetail
 * objects. All leaf values are strings, so statuses, amounts and times must be parsed by the
 * reader, and any nested member left out of a reply stays null.
 */
using System.Collections.Generic;

namespace PubConsole.Invoice
{
    /// <summary>
    /// serialNos and orderNos start null, so assign a list before calling Add; a serializer that
    /// writes null members sends an unassigned list as null, not as an empty array. Nothing here
    /// requires one list over the other, and both can be filled at once. isOfferInvoiceDetail is
    /// text, so it takes "1" or "0", not a number or a bool.
    /// </summary>
    public class queryInvoiceTemp
    {
        /// <summary>
        /// 税局发票号
        /// </summary>
        public List<string> serialNos { get; set; }
        /// <summary>
        /// 商家订单号
        /// </summary>
        public List<string> orderNos { get; set; }
        /// <summary>
        /// 是否需要返回开票详情(注:丰富开票详情返回内容)
        /// 0不返回 1返回
        /// </summary>
        public string isOfferInvoiceDetail { get; set; }
        
    }

    /// <summary>
    /// One invoice as returned. Every scalar is a string: status must be compared as text such as
    /// "2", and amounts must be parsed before arithmetic, since exTaxAmount "100.00" + taxAmount
    /// "13.00" concatenates to "100.0013.00" instead of giving 113.00. Buyer fields are named
    /// differently from saveScanTemp: payerName, payerTaxNo, phone and deptId against buyerName,
    /// buyerTaxNum, notifyPhone and departmentId. Copying between the two must therefore go field
    /// by field. invoiceItems is the only nested list; vehicleInfo, secondHandCarInfo and
    /// additionalElementList are single objects and stay null when absent.
    /// </summary>
    public class queryInvoiceResult
    {
        /// <summary>
        /// 税局发票号
        /// </summary>
        public string serialNo { get; set; }
        /// <summary>
        /// 原始订单号
        /// </summary>
        public string orderNo { get; set; }
        /// <summary>
        /// 开 票 状 态 ( 0:开 票 中 , 1 开 票 失 败 , 2:开 票 成 功 , 3:开 票 撤 销 , 4 已 填 开 , 5:开 票 冲 红)
        /// </summary>
        public string status { get; set; }
        /// <summary>
        /// 开票状态描述
        /// </summary>
        public string statusMsg { get; set; }
        /// <summary>
        /// 失败原因5:开票冲红
        /// </summary>
        public string failCause { get; set; }
        /// <summary>
        /// pdf文件地址，该地址默认有效期1个月（1个月发票文件自动清理）
        /// </summary>
        public string pdfUrl { get; set; }
        /// <summary>
        /// 发票图片地址
        /// </summary>
        public string pictureUrl { get; set; }
        /// <summary>
        /// 开票时间
        /// </summary>
        public string invoiceTime { get; set; }
        /// <summary>
        /// 发票代码
        /// </summary>
        public string invoiceCode { get; set; }
        /// <summary>
        /// 发票号码
        /// </summary>
        public string invoiceNo { get; set; }
        /// <summary>
        /// 全电发票票号
        /// </summary>
        public string allElectronicInvoiceNumbe { get; set; }
        /// <summary>
        /// 不含税金额
        /// </summary>
        public string exTaxAmount { get; set; }
        /// <summary>
        /// 税额
        /// </summary>
        public string taxAmount { get; set; }
        /// <summary>
        /// 价税合计
        /// </summary>
        public string orderAmount { get; set; }
        /// <summary>
        /// 购方名称(个人为空)
        /// </summary>
        public string payerName { get; set; }
        /// <summary>
        /// 购方税号
        /// </summary>
        public string payerTaxNo { get; set; }
        /// <summary>
        /// 购方地址
        /// </summary>
        public string address { get; set; }
        /// <summary>
        /// 购方电话
        /// </summary>
        public string telephone { get; set; }
        /// <summary>
        /// 购方银行账户
        /// </summary>
        public string bankAccount { get; set; }
        /// <summary>
        /// 发票类型
        /// 1:专票,2:普票,3:数电专票,4:数电普票
        /// </summary>
        public string invoiceKind { get; set; }
        /// <summary>
        /// 校验码
        /// 如果存在值，打印发票清单的时候需要展示在发票清单上
        /// </summary>
        public string checkCode { get; set; }
        /// <summary>
        /// 二维码
        /// 如果存在值，打印发票清单的时候需要展示在发票清单上
        /// </summary>
        public string qrCode { get; set; }
        /// <summary>
        /// 机器代码
        /// 如果存在值，打印发票清单的时候需要展示在发票清单上
        /// </summary>
        public string machineCode { get; set; }
        /// <summary>
        /// 密文
        /// 如果存在值，打印发票清单的时候需要展示在发票清单上
        /// </summary>
        public string cipherText { get; set; }
        /// <summary>
        /// 版式文件PDF下载链接
        /// </summary>
        public string paperPdfUrl { get; set; }
        /// <summary>
        /// 版式文件ORF下载链接
        /// </summary>
        public string ofdUrl { get; set; }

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
        /// 销方银行账户
        /// </summary>
        public string salerAccount { get; set; }
        /// <summary>
        /// 销方电话
        /// </summary>
        public string salerTel { get; set; }
        /// <summary>
        /// 销方地址
        /// </summary>
        public string salerAddress { get; set; }
        /// <summary>
        /// 销方税号
        /// </summary>
        public string salerTaxNum { get; set; }
        /// <summary>
        /// 销售方
        /// </summary>
        public string saleName { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }
        /// <summary>
        /// 成品油标识 1:成品油 , 0:不是成品油
        /// </summary>
        public string productOilFlag { get; set; }
        /// <summary>
        /// 预览pdf图片base64字符串数组
        /// </summary>
        public string imgUrls { get; set; }
        /// <summary>
        /// 分机号
        /// </summary>
        public string extensionNumber { get; set; }
        /// <summary>
        /// 终端号
        /// </summary>
        public string terminalNumber { get; set; }
        /// <summary>
        /// 开票点id
        /// </summary>
        public string deptId { get; set; }
        /// <summary>
        /// 开票人id
        /// </summary>
        public string clerkId { get; set; }
        /// <summary>
        /// 发票代码
        /// </summary>
        public string oldInvoiceCode { get; set; }
        /// <summary>
        /// 发票号码
        /// </summary>
        public string oldInvoiceNo { get; set; }
        /// <summary>
        /// 全电发票票号
        /// </summary>
        public string oldEleInvoiceNumber { get; set; }
        /// <summary>
        /// 清单发票里面的清单明细项目名称
        /// </summary>
        public string listName { get; set; }
        /// <summary>
        /// 开票类型标志 默认0，0：普通发票 1：清单标志
        /// </summary>
        public string listFlag { get; set; }
        /// <summary>
        /// 购方手机
        /// </summary>
        public string phone { get; set; }
        /// <summary>
        /// 购方邮箱
        /// </summary>
        public string notifyEmail { get; set; }
        /// <summary>
        /// 车辆销货标识 0:普通发票 1：机动车销售发票 2：二手车销售发票
        /// </summary>
        public string vehicleFlag { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public string createTime { get; set; }
        /// <summary>
        /// 更新时间
        /// </summary>
        public string updateTime { get; set; }
        /// <summary>
        /// 代开蓝票标志位  Y:代开蓝票；N:非代开蓝票，开票类型为蓝票非代开标志：Y 且查询发票信息：invoiceType = 1 可以使用冲红撤销接口：发票冲红撤销，当前用户，使用代开的方式进行冲红。
        /// </summary>
        public string proxyInvoiceFlag { get; set; }
        /// <summary>
        /// 开票日期
        /// </summary>
        public string invoiceDate { get; set; }
        /// <summary>
        /// 发票类型 0：蓝票 1:红票 2:作废票，不能查询到已经冲红作废的发票详情
        /// </summary>
        public string invoiceType { get; set; }
        /// <summary>
        /// 红字类型 0:发票红冲, 非人工冲红 ,1:人工冲红 只有为人工冲红的时候可以使用冲红撤销接口进行发票冲红 查询偶发性延迟，冲红发票能查到发票详情，但缺少红字类型
        /// </summary>
        public string redReason { get; set; }
        /// <summary>
        /// 发票作废时间
        /// </summary>
        public string invalidTime { get; set; }
        /// <summary>
        /// 查询作废发票的信息为1  0:销方人员作废  1 购方异常作废  2税局异常作废  3税局异常+购方异常
        /// </summary>
        public string invalidSource { get; set; }
        /// <summary>
        /// 查询作废发票的信息为1  作废原因 1:销货退回 2:开票有误 3:订单取消 4:其他 5:信息错误 6:客户要求 7:商品质量问题"
        /// </summary>
        public string invalidReason { get; set; }
        /// <summary>
        /// 特定事项,非空时：ZENGZHISHUIKECHULI:增值税税控服务费 其他未定义原字符串
        /// </summary>
        public string specificReason { get; set; }
        /// <summary>
        /// 对应历史字段specificReason
        /// </summary>
        public string specificFactor { get; set; }
        /// <summary>
        /// 定向发票-联系人姓名
        /// </summary>
        public string buyerManagerName { get; set; }
        /// <summary>
        /// 定向发票-联系人证件类型 01:身份证, 02:港澳居民来往内地通行证, 03:台湾居民来往内地通行证, 04:境外个人身份证件, 99:其他个人证件类型
        /// </summary>
        public string managerCardType { get; set; }
        /// <summary>
        /// 定向发票-联系人证件号码
        /// </summary>
        public string managerCardNo { get; set; }
        /// <summary>
        /// 清单列表
        /// </summary>
        public List<invoiceItemsDetail> invoiceItems { get; set; }
        /// <summary>
        /// 机动车信息
        /// </summary>
        public vehicleInfoDetail vehicleInfo { get; set; }
        /// <summary>
        /// 二手车信息
        /// </summary>
        public secondHandCarInfoDetail secondHandCarInfo { get; set; }
        /// <summary>
        /// 发票附加要素-类型   顺序应该与附加要素- 序号-要素值列表 的类型顺序一一对应
        /// </summary>
        public string additionalElementName { get; set; }
        /// <summary>
        /// 发票附加要素-发票要素列表
        /// </summary>
        public additionalElementListDetail additionalElementList { get; set; }
    }

    /// <summary>
    /// One line of a queried invoice. Its names differ from saveScanTempDetail (itemName, itemNum
    /// and itemTaxRate against goodsName, num and taxRate), so request lines and returned lines are
    /// not matched by name. itemAmount and itemTaxAmount are separate strings, and a line of "100"
    /// and "13" totals 113 only after both are parsed.
    /// </summary>
    public class invoiceItemsDetail
    {
        /// <summary>
        /// 项目名称
        /// </summary>
        public string itemName { get; set; }
        /// <summary>
        /// 项目简码
        /// </summary>
        public string itemCodeAbb { get; set; }
        /// <summary>
        /// 项目单位
        /// </summary>
        public string itemUnit { get; set; }
        /// <summary>
        /// 单价
        /// </summary>
        public string itemPrice { get; set; }
        /// <summary>
        /// 税率
        /// </summary>
        public string itemTaxRate { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public string itemNum { get; set; }
        /// <summary>
        /// 不含税金额
        /// </summary>
        public string itemAmount { get; set; }
        /// <summary>
        /// 税额
        /// </summary>
        public string itemTaxAmount { get; set; }
        /// <summary>
        /// 规格型号
        /// </summary>
        public string itemSpec { get; set; }
        /// <summary>
        /// 商品编码
        /// </summary>
        public string itemCode { get; set; }
        /// <summary>
        /// 自行编码
        /// </summary>
        public string itemSelfCode { get; set; }
        /// <summary>
        /// 是否含税 含，不含
        /// </summary>
        public string isIncludeTax { get; set; }
        /// <summary>
        /// 发票行性质 0：正常行 1：折扣行 2：被折扣行
        /// </summary>
        public string invoiceLineProperty { get; set; }
        /// <summary>
        /// 零税率标识 非零税率:“”， 普通零税率:“0“， 免税:“1”， 不征收:“2”， 普通零税率:“3”
        /// </summary>
        public string zeroRateFlag { get; set; }
        /// <summary>
        /// 优惠政策名称
        /// </summary>
        public string favouredPolicyName { get; set; }
        /// <summary>
        /// 是否使用优惠政策 0：不启用 1：启用 空：和0的效果一致
        /// </summary>
        public string favouredPolicyFlag { get; set; }
        /// <summary>
        /// 扣除额
        /// </summary>
        public string deduction { get; set; }
    }

    /// <summary>
    /// Motor-vehicle data for a queried invoice. vehicleInfo on queryInvoiceResult may be null, so
    /// test it before reading any member. Measures such as tonnage and maxCapacity are text and
    /// need parsing before they are compared, because "10" sorts before "9" as a string.
    /// </summary>
    public class vehicleInfoDetail
    {
        /// <summary>
        /// 车辆类型
        /// </summary>
        public string vehicleType { get; set; }
        /// <summary>
        /// 厂牌型号
        /// </summary>
        public string brandModel { get; set; }
        /// <summary>
        /// 产 地
        /// </summary>
        public string productOrigin { get; set; }
        /// <summary>
        /// 合格证号
        /// </summary>
        public string certificate { get; set; }
        /// <summary>
        /// 进口证明书号
        /// </summary>
        public string importCerNum { get; set; }
        /// <summary>
        /// 商检单号
        /// </summary>
        public string insOddNum { get; set; }
        /// <summary>
        /// 发动机号码
        /// </summary>
        public string engineNum { get; set; }
        /// <summary>
        /// 车辆识别代号/车架号码
        /// </summary>
        public string vehicleCode { get; set; }
        /// <summary>
        /// 完税证明号码
        /// </summary>
        public string intactCerNum { get; set; }
        /// <summary>
        /// 吨位
        /// </summary>
        public string tonnage { get; set; }
        /// <summary>
        /// 限乘人数
        /// </summary>
        public string maxCapacity { get; set; }
        /// <summary>
        /// 主管税务机关代码
        /// </summary>
        public string taxOfficeCode { get; set; }
        /// <summary>
        /// 主管税务机关名称
        /// </summary>
        public string taxOfficeName { get; set; }
        /// <summary>
        /// 身份证号/组织机构代码
        /// </summary>
        public string idNumOrgCode { get; set; }
        /// <summary>
        /// 生产厂家名称
        /// </summary>
        public string manufacturerName { get; set; }
    }

    /// <summary>
    /// Used-car data. Its seller members (sellerName, sellerTaxnum, sellerAddress and sellerPhone)
    /// are separate from saleName and the saler fields on queryInvoiceResult. Nothing links or
    /// syncs the two sets, so a reader has to choose which one to show. Like vehicleInfo,
    /// secondHandCarInfo may be null.
    /// </summary>
    public class secondHandCarInfoDetail
    {
        /// <summary>
        /// 机构类型
        /// </summary>
        public string organizeType { get; set; }
        /// <summary>
        /// 车辆类型
        /// </summary>
        public string vehicleType { get; set; }
        /// <summary>
        /// 厂牌型号
        /// </summary>
        public string brandModel { get; set; }
        /// <summary>
        /// 车辆识别代号/车架号码
        /// </summary>
        public string vehicleCode { get; set; }
        /// <summary>
        /// 完税证号码
        /// </summary>
        public string intactCerNum { get; set; }
        /// <summary>
        /// 登记证号码
        /// </summary>
        public string licenseNumber { get; set; }
        /// <summary>
        /// 登记证书
        /// </summary>
        public string registerCertNo { get; set; }
        /// <summary>
        /// 不动产单货开具名称
        /// </summary>
        public string vehicleManagementName { get; set; }
        /// <summary>
        /// 销售方名称
        /// </summary>
        public string sellerName { get; set; }
        /// <summary>
        /// 销售方税号
        /// </summary>
        public string sellerTaxnum { get; set; }
        /// <summary>
        /// 销售方地址
        /// </summary>
        public string sellerAddress { get; set; }
        /// <summary>
        /// 销售方电话
        /// </summary>
        public string sellerPhone { get; set; }
    }

    /// <summary>
    /// One extra invoice element, given as name, type and value text. queryInvoiceResult holds a
    /// single instance of it next to a separate additionalElementName string, and no code here
    /// relates the two.
    /// </summary>
    public class additionalElementListDetail
    {
        /// <summary>
        /// 发票要素名称
        /// </summary>
        public string elementName { get; set; }
        /// <summary>
        /// 发票要素类型
        /// </summary>
        public string elementType { get; set; }
        /// <summary>
        /// 发票要素值
        /// </summary>
        public string elementValue { get; set; }
    }

    /// <summary>
    /// Lookup reply. result is a list and may be null when the reply has none, so check it and its
    /// Count before indexing. The inherited code can be passed to ErrorTemp.ErrorMsg, which maps
    /// only the codes it lists: "070301" gives the accessToken mismatch text, and any unlisted
    /// value gives 未知错误！.
    /// </summary>
    public class queryInvoiceTempResult : resultTemp
    {
        /// <summary>
        /// 结果集
        /// </summary>
        public List<queryInvoiceResult> result { get; set; }
    }
}
