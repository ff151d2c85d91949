/*
 * Defines the data shapes this module exchanges with the invoicing service and reads from its own
 * tables. These are a start-up context, an invoice request with its goods lines, result envelopes,
 * and row classes whose properties match the columns created by InitSql_Invoice. All are plain
 * Serializable auto-property bags with no validation and no defaults, so reference properties
 * start as null and value-type ones as zero. Request amounts, quantities and rates travel as
 * strings, leaving number formatting to whoever fills them, while the row classes use DateTime and
 * decimal for the matching columns.
 */
using System;
using System.Collections.Generic;

namespace PubConsole.Invoice
{
    /// <summary>
    /// Carries the context the module starts with: database server, name and login, operator and
    /// branch numbers, local directory and web API URL, all as unchecked strings.
    /// </summary>
    [Serializable]
    public class InitInvoiceJson
    {
        /// <summary>
        /// 产品编号
        /// </summary>
        public string ProductId { get; set; }
        /// <summary>
        /// 产品名称
        /// </summary>
        public string ProductName { get; set; }
        /// <summary>
        /// 服务器
        /// </summary>
        public string ServerName { get; set; }
        /// <summary>
        /// 数据库
        /// </summary>
        public string Database { get; set; }
        /// <summary>
        /// 登录账号
        /// </summary>
        public string LogId { get; set; }
        /// <summary>
        /// 登录密码
        /// </summary>
        public string LogPass { get; set; }
        /// <summary>
        /// 操作员工号
        /// </summary>
        public string OperId { get; set; }
        /// <summary>
        /// 电子会员卡所属柜组
        /// </summary>
        public string zbBranchNo { get; set; }
        /// <summary>
        /// 操作员柜组编号
        /// </summary>
        public string BranchNo { get; set; }
        /// <summary>
        /// 配货门店编号
        /// </summary>
        public string StockNo { get; set; }
        /// <summary>
        ///  本机物理地址
        /// </summary>
        public string AppDir { get; set; }
        /// <summary>
        /// 操作员权限柜组
        /// </summary>
        public string Oper_GrantBranch { get; set; }
        /// <summary>
        /// webapi的URL
        /// </summary>
        public string webApiUrl { get; set; }
    }

    /// <summary>
    /// Invoice request: seller fields correspond to the invoice_api_taxno, phone, address and
    /// account settings per their comments, buyer fields describe the customer, and detail holds
    /// the goods lines. detail is null until a caller assigns a list, so adding a line to a fresh
    /// instance throws NullReferenceException.
    /// </summary>
    [Serializable]
    public class InvoiceModelJosn
    {
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string cardid { get; set; }
        /// <summary>
        /// 会员openid
        /// </summary>
        public string openid { get; set; }
        /// <summary>
        /// 类型 s-销货
        /// </summary>
        public string kptype { get; set; }
        /// <summary>
        /// 订单号
        /// </summary>
        public string orderno { get; set; }
        /// <summary>
        /// 销方税号
        /// </summary>
        public string saletaxnum { get; set; }
        /// <summary>
        /// 销方地址
        /// </summary>
        public string saleaddress { get; set; }
        /// <summary>
        /// 销方电话
        /// </summary>
        public string salephone { get; set; }
        /// <summary>
        /// 销方银行账号
        /// </summary>
        public string saleaccount { get; set; }
        /// <summary>
        /// 收银员（开票员）
        /// </summary>
        public string clerk { get; set; }
        /// <summary>
        /// 总价
        /// </summary>
        public string ordertotal { get; set; }
        /// <summary>
        /// 开票日期
        /// </summary>
        public string invoicedate { get; set; }
        /// <summary>
        /// 收款人
        /// </summary>
        public string payee { get; set; }
        /// <summary>
        /// 复核人
        /// </summary>
        public string checker { get; set; }
        /// <summary>
        /// 开票备注
        /// </summary>
        public string remark { get; set; }
        /// <summary>
        /// 购方名称
        /// </summary>
        public string buyername { get; set; }
        /// <summary>
        /// 购方税号
        /// </summary>
        public string taxnum { get; set; }
        /// <summary>
        /// 购方银行账号
        /// </summary>
        public string account { get; set; }
        /// <summary>
        /// 购方邮箱
        /// </summary>
        public string email { get; set; }
        /// <summary>
        /// 购方固定电话
        /// </summary>
        public string telephone { get; set; }
        /// <summary>
        /// 购方地址
        /// </summary>
        public string address { get; set; }
        /// <summary>
        /// 购方移动电话
        /// </summary>
        public string phone { get; set; }
        /// <summary>
        /// 排除购方信息修改
        /// </summary>
        public string buyerinfoEditable { get; set; }
        /// <summary>
        /// A string like its neighbours; nothing in this class sets or checks its value.
        /// </summary>
        public string cpybz { get; set; }
        /// <summary>
        /// 清单标志-为9时需要清单
        /// </summary>
        public string qdbz { get; set; }
        /// <summary>
        /// 清单名称
        /// </summary>
        public string qdxmmc { get; set; }

        /// <summary>
        /// 明细
        /// </summary>
        public List<InvoiceItemDetailJosn> detail { get; set; }
        /// <summary>
        /// 发票设置表上的仓店
        /// </summary>
        public string invoice_branch_no { get;set;}

    }

    /// <summary>
    /// One goods line of an invoice. hsbz tells whether price already includes tax, so the same
    /// price string stands for a different net amount under '0' and under '1'.
    /// </summary>
    [Serializable]
    public class InvoiceItemDetailJosn
    {

        /// <summary>
        /// 商品名称
        /// </summary>
        public string goodsname { get; set; }
        /// <summary>
        ///  含税标识  0-不含税 1-含税
        /// </summary>
        public string hsbz { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public string num { get; set; }
        /// <summary>
        /// 单价
        /// </summary>
        public string price { get; set; }
        /// <summary>
        /// 商品编码
        /// </summary>
        public string spbm { get; set; }
        /// <summary>
        /// 规格型号
        /// </summary>
        public string spec { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string unit { get; set; }
        /// <summary>
        /// 优惠政策标识
        /// </summary>
        public string yhzcbs { get; set; }
        /// <summary>
        ///  增值税特殊管理
        /// </summary>
        public string zzstsgl { get; set; }
        /// <summary>
        /// 零税率标识 1-出口免税和其它免税优惠政策 2- 不征税 3- 普通零税率
        /// </summary>
        public string lslbs { get; set; }
        /// <summary>
        ///  税率
        /// </summary>
        public string taxrate { get; set; }
        /// <summary>
        ///  扣除额
        /// </summary>
        public string kce { get; set; }
        /// <summary>
        /// 城市维护建设税  依据开票城市情况而定  123
        /// </summary>
        public string zsbm { get; set; }
        /// <summary>
        ///  折扣
        /// </summary>
        public string zke { get; set; }
    }


    /// <summary>
    /// Service reply whose status is compared as text ('1' or '2' per its comment). If qrcodeUrl is
    /// stored in t_rm_invoice_flow.qrcode_url, it must fit that varchar(500) column.
    /// </summary>
    [Serializable]
    public class NNResult
    {
        /// <summary>
        /// 1-成功 2-失败
        /// </summary>
        public string status { get; set; }
        /// <summary>
        /// 消息
        /// </summary>
        public string msg { get; set; }
        /// <summary>
        /// 二维码
        /// </summary>
        public string qrcodeUrl { get; set; }
    }

    /// <summary>
    /// Generic envelope in which ErrorCode '1' means success. ResData is untyped and must be cast
    /// by the reader, while StrResData carries a result as JSON text.
    /// </summary>
    [Serializable]
    public class InvoiceResult
    {
        /// <summary>
        /// 成功返回:1 失败为其他值(与接口错误代码相同)
        /// </summary>
        public string ErrorCode { get; set; }
        /// <summary>
        /// 如果错误指明错误原因
        /// </summary>
        public string ErrorMessage { get; set; }
        /// <summary>
        /// 返回数据
        /// </summary>
        public object ResData { get; set; }
        /// <summary>
        /// json字符
        /// </summary>
        public string StrResData { get; set; }

    }

    /// <summary>
    /// Same envelope as InvoiceResult, but ResData is typed as a list of unit mappings, so a JSON
    /// reply deserialises straight into ResItemUnitJson items.
    /// </summary>
    [Serializable]
    public class InvoiceResult2
    {
        /// <summary>
        /// 成功返回:1 失败为其他值(与接口错误代码相同)
        /// </summary>
        public string ErrorCode { get; set; }
        /// <summary>
        /// 如果错误指明错误原因
        /// </summary>
        public string ErrorMessage { get; set; }
        /// <summary>
        /// 返回数据
        /// </summary>
        public List<ResItemUnitJson> ResData { get; set; }

    }

    /// <summary>
    /// 发票设置表
    /// </summary>
    [Serializable]
    public class InvoiceSetingJson
    {
        /// <summary>
        /// 授权服务
        /// </summary>
        public string GrantString { get; set; }
    }

    /// <summary>
    /// 重开发票实体
    /// </summary>
    [Serializable]
    public class InvoiceAnewJson
    {
        /// <summary>
        /// 订单号
        /// </summary>
        public string orderno{get;set;}
    }

    /// <summary>
    /// 初始化返回json
    /// </summary>
    [Serializable]
    public class InitResJson
    {
        /// <summary>
        /// 小票
        /// </summary>
        public string Invoice_Detail { get; set; }

        /// <summary>
        /// Like the other InitResJson members, this is a string, so any on/off meaning has to be
        /// compared as text.
        /// </summary>
        public string Invoice_Pos_Msg_Send { get; set; }

        /// <summary>
        /// 开票直接打印POS
        /// </summary>
        public string Invoice_Pos_Print { get; set; }
        /// <summary>
        /// 已经开票提示
        /// </summary>
        public string Invoice_Tip_Msg { get; set; }
      

    }

    /// <summary>
    /// 开票流水表
    /// </summary>
    [Serializable]
    public class t_rm_invoice_flow
    {
        /// <summary>
        /// Not part of the table key; rows are identified by flow_no together with branch_no.
        /// </summary>
        public string kpflow_no { get; set; }
        public string flow_no { get; set; }
        /// <summary>
        /// Limited to 10 characters by the kptype column.
        /// </summary>
        public string kptype { get; set; }
        /// <summary>
        /// Non-nullable here although the invoice_date column allows NULL, so a reader must map a
        /// NULL column to some DateTime value before assigning it.
        /// </summary>
        public DateTime invoice_date { get; set; }
        public string oper_no { get; set; }
        /// <summary>
        /// The column holds at most 500 characters.
        /// </summary>
        public string qrcode_url { get; set; }
        /// <summary>
        /// Second half of the table key with flow_no, and required in the table.
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// numeric(16,4) keeps four decimals, so 12.34567 is stored as 12.3457; the column allows
        /// NULL while this decimal does not.
        /// </summary>
        public decimal invoice_amt { get; set; }

    }


    /// <summary>
    /// 开票设置表
    /// </summary>
    [Serializable]
    public class t_rm_invoice_setting
    {
        /// <summary>
        /// Identity column assigned by the database, so inserts leave it out and read it back
        /// afterwards.
        /// </summary>
        public int id { get; set; }
        /// <summary>
        /// Required, and at most 20 characters in the table.
        /// </summary>
        public string invoice_branch_no { get; set; }
        public string invoice_api_url { get; set; }
        public string invoice_api_identity { get; set; }
        /// <summary>
        /// Nullable in the table, unlike the URL and identity above.
        /// </summary>
        public string invoice_api_appsecret { get; set; }
        public string invoice_api_taxno { get;set;}//销方税号
        public string invoice_api_phone { get; set; }//销方电话
        public string invoice_api_address { get; set; }//销方地址
        public string invoice_api_account { get; set; }//销方银行账号

        /// <summary>
        /// Comes from AlterDbSql rather than the create script. char(2) pads stored values, so 'p'
        /// reads back as 'p ', and rows that existed before the column was added hold NULL.
        /// </summary>
        public string invoiceLine { get; set; }//开票线索 p-发票接口  ov-接口  nuonuo-诺诺
    }

    /// <summary>
    /// 税号token表
    /// </summary>
    [Serializable]
    public class t_rm_invoice_taxnum
    {
        /// <summary>
        /// Primary key, so each tax number holds exactly one token row; both columns are required.
        /// </summary>
        public string taxnum_no { get; set; }
        public string token { get; set; }
    }


    /// <summary>
    /// 发票流水查询返回结果
    /// </summary>
    [Serializable]
    public class ResInvoiceQueryJson: t_rm_invoice_flow
    {
       /// <summary>
       /// 操作员名称
       /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// 仓店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 发票接口返回数据
        /// </summary>
        public queryInvoiceResult queryInvoice { get; set; }
    }

    /// <summary>
    /// Matches t_rm_invoice_item_unit, with one row per item_no. zqty is a non-nullable decimal
    /// here but a nullable numeric(9,3) column, so NULL must be mapped, and values above 999999.999
    /// do not fit.
    /// </summary>
    [Serializable]
    public class ResItemUnitJson
    {
        /// <summary>
        /// 货号
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 主单位编号
        /// </summary>
        public string unit_no { get; set; }

        /// <summary>
        /// 辅单位编号
        /// </summary>
        public string zunit_no { get; set; }

        /// <summary>
        /// 包装数量
        /// </summary>
        public decimal zqty { get; set; }
    }

    /// <summary>
    /// 查询实体
    /// </summary>
    [Serializable]
    public class InvoiceQueryJson
    {
        /// <summary>
        /// 开票时间起
        /// </summary>
        public string beginDate { get; set; }
        /// <summary>
        /// 开票时间止
        /// </summary>
        public string endDate { get; set; }
        /// <summary>
        /// 流水号
        /// </summary>
        public string flowNo { get; set; }
        /// <summary>
        /// 柜组
        /// </summary>
        public string branchNo { get; set; }
        /// <summary>
        /// 排序
        /// </summary>
        public string orderStr { get; set; }
        /// <summary>
        /// 当前页
        /// </summary>
        public int pageIndex { get; set; }
        /// <summary>
        /// 每页
        /// </summary>
        public int pageSize { get; set; }
        /// <summary>
        /// 全查
        /// </summary>
        public bool getAllData { get; set; }
    }
}
