/*
 * Carries the filter values that a sheet or record query reads, as one serializable object. Every
 * public member is a property whose setter stores the value unchanged and whose getter returns it.
 * Nothing validates, combines or normalizes the values, and no member calls another. Most members
 * start at their type default, so an unset string filter reads null, but a few fields have
 * initializers that callers see without setting anything. Because of [Serializable], serializers
 * that honour it write out every instance field, including the hidden fields behind
 * auto-properties, so renaming or retyping any field changes the serialized form.
 */
using System;

namespace PubConsole
{
    /// <summary>
    /// SheetQueryParamsEntity 的摘要说明
    /// 单据查询参数实体
    /// </summary>
    [Serializable]	
    public class SheetQueryParamsEntity
    {
        //单据查询开始日期
        private string _beginDate;
        //单据查询结束日期
        private string _endDate;
        //商品提取开始日期
        private string _gBeginDate;
        //商品提取结束日期
        private string _gEndDate;
        //发票开始日期
        private string _lBeginDate;
        //发票结束日期
        private string _lEndDate;
        //单据号满足条件的值
        private string _sheetNo;
        //机构号满足条件的值
        private string _branchNo;
        //转单号满足条件的值
        private string _transNo;
        //烟类供应商编号满足条件的值
        private string _supcustNo;
        //客户货商编号满足条件的值
        private string _customerNo;
        //单据状态满足条件的值
        private int? _orderStatus;
        //单据状态1满足条件的值
        private string _orderStatus1;
        //审批标志满足条件的值，1=已审批，2=未审批
        private string _approveFlag;
        //单据金额满足条件的值
        private decimal? _sheetAmt;
        //操作员编码
        private string _operID;
        //机构标志
        private string _branchFlag;
        //送货机构满足条件的值
        private string _d_branchNo;
        //包含其他机构审批业务单据标志 1=包含，0=不包含
        private string _otherApprFlag;
        //机构区域满足条件的值
        private string _branchArea;
        //客户区域满足条件的值
        private string _customerArea;
        //商品类别编码满足条件的值
        private string _itemClsNo;
        //商品货号满足条件的值
        private string _itemNo;
        //商品品牌编码满足条件的值
        private string _brandNo;
        //付款方式|=散户付款专用  /=散户付款并提货专用  1=公司付款专用  2=公司付款并提货专用
        private string _payType;
        //商品条码满足条件的值
        private string _barCode;
        //会员编号满足条件的值
        private string _vipNo;
        //会员类型满足条件的值
        private string _vipType;
        //流水单是否查询本人会员卡下的会员
        private string _query_selfVip;

        private string _cardID;
        //营业员满足条件的值
        private string _saleMan;
        //流水单号满足条件的值
        private string _flowNo;        
        /// <summary>
        /// 柜台号满足条件的值
        /// </summary>
        private string _posNo;
        //付款方式满足条件的值
        private string _payway;
        //商品规格满足条件的值
        private string _item_subno;

        /// <summary>
        /// This property and the gift, plan and status properties after it use backing fields
        /// declared at the end of the class. C# allows a field to be used before its declaration,
        /// so this ordering has no effect.
        /// </summary>
        public string Gift_class_id
        {
            get { return _gift_class_id; }
            set { _gift_class_id = value; }
        }
        public string Gift_type_cond
        {
            get { return _gift_type_cond; }
            set { _gift_type_cond = value; }
        }
        /// <summary>
        /// 有效礼券
        /// </summary>
        public string QValidGift
        {
            get { return _qValidGift; }
            set { _qValidGift = value; }
        }
        public string QSaleGift
        {
            get { return _qSaleGift; }
            set { _qSaleGift = value; }
        }
        public string GiftcertNo
        { 
            get { return _giftcert_no; }
            set { _giftcert_no = value; }
        }
        public string Status
        { 
            get { return _status; }
            set { _status = value; }
        }
        public string TypeFlag
        {
            get { return _typeflag; }
            set { _typeflag = value; }
        }
        /// <summary>
        /// 方案标志
        /// </summary>
        public string PlanFlag
        {
            get { return _planflag; }
            set { _planflag = value; }
        }
        /// <summary>
        /// 方案编号
        /// </summary>
        public string PlanNo
        {
            get { return _planNo; }
            set { _planNo = value;}
        }
        /// <summary>
        /// 特殊销售卡串码标志
        /// </summary>
        public string SpecFlag
        {
            get { return _specFlag; }
            set { _specFlag = value; }
        }
        #region 特殊销售业务参数
        /// <summary>
        /// 是否显示全球通(移动的特殊业务卡类)充值子单
        /// </summary>
        public bool ShowWSCRecharge
        {
            get { return _showWSCRecharge; }
            set { _showWSCRecharge = value; }
        }
        #endregion

        /// <summary>
        /// 是否存在机构对应品牌表
        /// </summary>
        public bool ExistsBrandTable
        {
            // This and the other bool members (ShowWSCRecharge, ValidStock, IsSheetKHHD,
            // IsExclusiveGiftItem, IsShowZeroDiff, IsBranch) start false, so each takes effect
            // only once set. IsDefault is the exception and starts true.
            get;
            set;
        }

        /// <summary>
        /// 是否显示全部
        /// </summary>
        public string Check_All
        {
            get { return _check_All; }
            set { _check_All = value; }
        }

        /// <summary>
        /// 退货折扣
        /// </summary>
        public string Rtn_Rate
        {
            get { return _rtn_Rate; }
            set { _rtn_Rate = value; }
        }

        public string ShowReturn
        {
            get { return _showReturn; }
            set { _showReturn = value; }
        }

        /// <summary>
        /// 折扣率
        /// </summary>
        public decimal Rate
        {
            get { return _rate; }
            set { _rate = value; }
        }

        /// <summary>
        /// 商品规格满足条件的值
        /// </summary>
        public string Item_subno
        {
            get { return _item_subno; }
            set { _item_subno = value; }
        }
        /// <summary>
        /// 付款方式满足条件的值
        /// </summary>
        public string PayWay
        {
            get { return _payway; }
            set { _payway = value; }
        }
        /// <summary>
        /// 柜台号满足条件的值
        /// </summary>
        public string PosNo
        {
            get { return _posNo; }
            set { _posNo = value; }
        }
        /// <summary>
        /// 流水单号满足条件的值
        /// </summary>
        public string FlowNo
        {
            get { return _flowNo; }
            set { _flowNo = value; }
        }
        /// <summary>
        /// 营业员满足条件的值
        /// </summary>
        public string SaleMan
        {
            get { return _saleMan; }
            set { _saleMan = value; }
        }
        public string CardID
        {
            get { return _cardID; }
            set { _cardID = value; }
        }
        /// <summary>
        /// 会员类型满足条件的值
        /// </summary>
        public string VipType
        {
            get { return _vipType; }
            set { _vipType = value; }
        }
        /// <summary>
        /// 会员编号满足条件的值
        /// </summary>
        public string VipNo
        {
            get { return _vipNo; }
            set { _vipNo = value; }
        }
        /// <summary>
        /// 商品条码满足条件的值
        /// </summary>
        public string BarCode
        {
            get { return _barCode; }
            set { _barCode = value; }
        }
        /// <summary>
        /// 付款方式|=散户付款专用  /=散户付款并提货专用  1=公司付款专用  2=公司付款并提货专用
        /// </summary>
        public string PayType
        {
            // The code is kept exactly as given. Nothing limits it to the listed values, and unset
            // reads null, which is none of them.
            get { return _payType; }
            set { _payType = value; }
        }
        /// <summary>
        /// 商品品牌编码满足条件的值
        /// </summary>
        public string BrandNo
        {
            get { return _brandNo; }
            set { _brandNo = value; }
        }
        /// <summary>
        /// 商品货号满足条件的值
        /// </summary>
        public string ItemNo
        {
            get { return _itemNo; }
            set { _itemNo = value; }
        }
        /// <summary>
        /// 是否拿默认值
        /// </summary>
        public bool IsDefault
        {
            get { return _isDefault; }
            set { _isDefault = value; }
        }
       /// <summary>
        /// 单据查询开始日期
        /// </summary>
        public string BeginDate
        {
            // Dates are kept as strings exactly as supplied. No parsing or format check happens
            // here, so the format must be whatever the caller and the consuming query agree on.
            get { return _beginDate; }
            set { _beginDate =value ; }
        }
       /// <summary>
        /// 单据查询结束日期
       /// </summary>
        public string EndDate
        {
            get { return _endDate; }
            set { _endDate =value ; }
        }
        /// <summary>
        /// 单据查询开始日期
        /// </summary>
        public string gBeginDate
        {
            // The gBeginDate/gEndDate and lBeginDate/lEndDate pairs have their own fields, so
            // setting BeginDate or EndDate leaves them null.
            get { return _gBeginDate; }
            set { _gBeginDate = value; }
        }
        /// <summary>
        /// 单据查询结束日期
        /// </summary>
        public string gEndDate
        {
            get { return _gEndDate; }
            set { _gEndDate = value; }
        }
        /// <summary>
        /// 单据查询开始日期（特殊业务）
        /// </summary>
        public string lBeginDate
        {
            get { return _lBeginDate; }
            set { _lBeginDate = value; }
        }
        /// <summary>
        /// 单据查询结束日期（特殊业务）
        /// </summary>
        public string lEndDate
        {
            get { return _lEndDate; }
            set { _lEndDate = value; }
        }
        /// <summary>
        /// 单据号满足条件的值
        /// </summary>
        public string SheetNo
        {
            get { return _sheetNo; }
            set { _sheetNo = value; }
        }
        /// <summary>
        /// 机构号满足条件的值
        /// </summary>
        public string BranchNo
        {
            // BranchNo, D_branchNo, DataGrantBranch and Oper_GrantBranch are independent strings.
            // Nothing here derives one from another or checks that they agree.
            get { return _branchNo; }
            set { _branchNo = value; }
        }
        /// <summary>
        /// 转单号满足条件的值
        /// </summary>
        public string TransNo
        {
            get { return _transNo; }
            set { _transNo = value; }
        }
        /// <summary>
        /// 烟类供应商编号满足条件的值
        /// </summary>
        public string SupcustNo
        {
            get { return _supcustNo; }
            set { _supcustNo = value; }
        }
        /// <summary>
        /// 客户货商编号满足条件的值
        /// </summary>
        public string CustomerNo
        {
            get { return _customerNo; }
            set { _customerNo = value; }
        }
        /// <summary>
        /// 单据状态满足条件的值
        /// </summary>
        public int? OrderStatus
        {
            // Being nullable, null rather than 0 is the unset state, and 0 can be set and read
            // back as a value of its own.
            get { return _orderStatus; }
            set { _orderStatus = value; }
        }
        /// <summary>
        /// 单据状态1满足条件的值
        /// </summary>
        public string OrderStatus1
        {
            get { return _orderStatus1; }
            set { _orderStatus1 = value; }
        }
        /// <summary>
        /// 审批标志满足条件的值，1=已审批，2=未审批
        /// </summary>
        public string  ApproveFlag
        {
            // This is a string code, not a number, so comparisons must use the string form, such
            // as "1". Unset reads null, which differs from both listed codes.
            get { return _approveFlag; }
            set { _approveFlag = value; }
        }
        /// <summary>
        /// 单据金额满足条件的值
        /// </summary>
        public decimal? SheetAmt
        {
            // Nullable like OrderStatus: null means no amount was given, and 0 is a separate,
            // settable value.
            get { return _sheetAmt; }
            set { _sheetAmt = value; }
        }
        /// <summary>
        /// 操作员编码
        /// </summary>
        public string OperID
        {
            get { return _operID; }
            set { _operID = value; }
        }
        /// <summary>
        /// 机构标志
        /// </summary>
        public string BranchFlag
        {
            get { return _branchFlag; }
            set { _branchFlag = value; }
        }
        /// <summary>
        /// 送货机构满足条件的值
        /// </summary>
        public string D_branchNo
        {
            get { return _d_branchNo; }
            set { _d_branchNo = value; }
        }
        /// <summary>
        /// 包含其他机构审批业务单据标志 1=包含，0=不包含
        /// </summary>
        public string OtherApprFlag
        {
            get { return _otherApprFlag; }
            set { _otherApprFlag = value; }
        }
        /// <summary>
        /// 机构区域满足条件的值
        /// </summary>
        public string BranchArea
        {
            get { return _branchArea; }
            set { _branchArea = value; }
        }
        /// <summary>
        /// 资金账户名
        /// </summary>
        public string CheckNo
        {
            get;
            set;
        }
        /// <summary>
        /// 客户名称满足条件的值
        /// </summary>
        public string CustomerName
        {
            get;
            set;
        }
        /// <summary>
        /// 客户区域满足条件的值
        /// </summary>
        public string CustomerArea
        {
            get { return _customerArea; }
            set { _customerArea = value; }
        }
        /// <summary>
        /// 商品类别编码满足条件的值
        /// </summary>
        public string ItemClsNo
        {
            get { return _itemClsNo; }
            set { _itemClsNo = value; }
        }
        /// <summary>
        /// 流水单是否查询本人会员卡下的会员
        /// </summary>
        public string QueryselfVip
        {
            get { return _query_selfVip; }
            set { _query_selfVip = value; }
        }
        /// <summary>
        /// 数据权限,对应机构
        /// </summary>
        public string DataGrantBranch
        {
            get;
            set;
        }
        /// <summary>
        /// 数据权限,对应数据类型
        /// </summary>
        public string DataGrantType
        {
            get;
            set;
        }
        /// <summary>
        /// 商品类别数据权限
        /// </summary>
        public string ItemClsDataGrant
        {
            get;
            set;
        }
        /// <summary>
        /// 商品品牌数据权限
        /// </summary>
        public string ItemBrandDataGrant
        {
            get;
            set;
        }
        /// <summary>
        /// 资金账目编码
        /// </summary>
        public string FeeCode
        {
            get;
            set;
        }
        /// <summary>
        /// 是否有效库存
        /// </summary>
        public bool ValidStock
        {
            get;
            set;
        }
        /// <summary>
        /// 其他条件
        /// </summary>
        public string ConditionEx
        {
            get;
            set;
        }
        /// <summary>
        /// 操作员等于条件
        /// </summary>
        public string OperIDEqual
        {
            get;
            set;
        }
        /// <summary>
        /// 是否查询KHHD单据
        /// </summary>
        public bool IsSheetKHHD
        {
            get;
            set;
        }
        /// <summary>
        /// 宝宝姓名
        /// </summary>
        public string BabyName
        {
            get;
            set;
        }
        /// <summary>
        /// 手机号
        /// </summary>
        public string TelNumber
        {
            get;
            set;
        }
        /// <summary>
        /// 服务类型
        /// </summary>
        public string ServerType
        {
            get;
            set;
        }
        /// <summary>
        /// 服务项目
        /// </summary>
        public string ServerItem
        {
            get;
            set;
        }
        /// <summary>
        /// 剩余次数
        /// </summary>
        public int RemainderCount
        {
            // A plain int, so unset and 0 both read as 0, and a caller cannot tell them apart.
            get;
            set;
        }
        /// <summary>
        /// 主要供应商
        /// </summary>
        public string MainSupCust
        {
            get;
            set;
        }
        /// <summary>
        /// 商品规格
        /// </summary>
        public string ItemSize
        {
            get;
            set;
        }
        /// <summary>
        /// 商品品牌
        /// </summary>
        public string ItemBrand
        {
            get;
            set;
        }
        /// <summary>
        /// 目标日期
        /// </summary>
        public DateTime TargetDate
        {
            // A non-nullable DateTime, so an unset target date reads as DateTime.MinValue. Test
            // against that value rather than null.
            get;
            set;
        }
        /// <summary>
        /// 目标日期1
        /// </summary>
        public DateTime TargetDate1
        {
            // Has the same MinValue default as TargetDate. The two are independent, and nothing
            // checks their order.
            get;
            set;
        }
        /// <summary>
        /// 季节
        /// </summary>
        public string Season
        {
            get;
            set;
        }
        /// <summary>
        /// 年份
        /// </summary>
        public string Year
        {
            get;
            set;
        }
        /// <summary>
        /// 时装系列
        /// </summary>
        public string FsSeries
        {
            get;
            set;
        }
        /// <summary>
        /// 会员生日卡有效天数
        /// </summary>
        public int ValidDays
        {
            // ValidDays and PromptBeforeValidDays are plain ints that default to 0 and are not
            // tied together in code. Nothing checks that the prompt days fall within the valid
            // days.
            get { return _validDays; }
            set { _validDays = value; }
        }

        /// <summary>
        /// 会员生日卡提醒天数
        /// </summary>
        public int PromptBeforeValidDays
        {
            get { return _promptBeforeValidDays; }
            set { _promptBeforeValidDays = value; }
        }
        /// <summary>
        /// 会员手机号
        /// </summary>
        public string Mobile
        {
            get;
            set;
        }
        /// <summary>
        /// 会员卡名称
        /// </summary>
        public string VipName
        {
            get;
            set;
        }
        /// <summary>
        /// 其他条件(复选框：已付/退货/包含页面模糊查询)
        /// </summary>
        public string OtherCondition
        {
            get;
            set;
        }

        /// <summary>
        /// 其他条件(复选框包含页面模糊查询)
        /// </summary>
        public string OtherCondition1
        {
            get;
            set;
        }
        /// <summary>
        /// 卡组编码
        /// </summary>
        public string KzNo
        {
            get;
            set;
        }
        /// <summary>
        /// 卡片使用机构范围 1-总部可以增加对应机构的客户化卡片 0-总部不能增加对应机构的客户化卡片
        /// </summary>
        public string VipUseRange
        {
            get;
            set;
        }
        /// <summary>
        /// 礼券编号
        /// </summary>
        public string VoucherNo
        {
            get;
            set;
        }
        /// <summary>
        /// 是否查询专柜商品
        /// </summary>
        public bool IsExclusiveGiftItem
        {
            get;
            set;
        }

        /// <summary>
        /// 是否显示为0的差异数量
        /// </summary>
        public bool IsShowZeroDiff
        {
            get;
            set;
        }
        /// <summary>
        /// 方案名称
        /// </summary>
        public string PlanName
        {
            get;
            set;
        }

        /// <summary>
        /// 是否包含本机构
        /// </summary>
        public bool IsBranch
        {
            get;
            set;
        }
        /// <summary>
        /// 操作员授权机构
        /// </summary>
        public string Oper_GrantBranch
        {
            get;
            set;
        }
        /// <summary>
        /// 商品类别备
        /// </summary>
        public string ItemClsNo2
        {
            // ItemClsNo2, ItemBrandNo2, ItemBrand and ItemSize are separate auto-properties, not
            // aliases of ItemClsNo, BrandNo or Item_subno. Setting one leaves its counterpart
            // unchanged.
            get;
            set;
        }
        /// <summary>
        /// 商品品牌编码
        /// </summary>
        public string ItemBrandNo2
        {
            get;
            set;
        }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name
        {
            get { return _item_name; }
            set { _item_name = value; }
        }
        /// <summary>
        /// 会员特殊商品[0或null=不排除,1=只显示会员特批商品,2=只显示不参加会员优惠商品]
        /// </summary>
        public string noVipPriceFlag
        {
            get { return _noVipPriceFlag; }
            set { _noVipPriceFlag = value; }
        }
        /// <summary>
        /// 特价打折[默认为0=全部，1=参加特价打折，2=不参加特价打折]
        /// </summary>
        public string OnlyPromSale
        {
            get { return _onlyPromSale; }
            set { _onlyPromSale = value; }
        }
        /// <summary>
        /// 库存标识
        /// </summary>
        public string stockFlag
        {
            get { return _stockFlag; }
            set { _stockFlag = value; }
        }
        /// <summary>
        /// 打印截止日期
        /// </summary>
        public string Expire
        {
            get { return _expire; }
            set { _expire = value; }
        }
        /// <summary>
        /// 促销方案规则
        /// </summary>
        public string Rule_no
        {
            get { return _rule_no; }
            set { _rule_no = value; }
        }


        /// <summary>
        /// Backing fields grouped here without initializers start at their type defaults: 0 for the
        /// ints, false for the bool and null for the strings.
        /// </summary>
        private int _validDays;
        private int _promptBeforeValidDays;

        private bool _showWSCRecharge;
        private string _planNo;//方案编号
        private string _specFlag;
        private string _gift_class_id;
        private string _gift_type_cond;
        private string _qValidGift;
        private string _qSaleGift;
        private string _giftcert_no;
        private string _status;
        private string _typeflag;
        private string _planflag;
        private string _check_All;

        private string _showReturn;
         
        /// <summary>
        /// Because of this initializer, Rtn_Rate reads back as an empty string rather than null
        /// until a caller assigns something else. A check for null alone therefore treats it as
        /// supplied.
        /// </summary>
        private string _rtn_Rate = string.Empty;
        /// <summary>
        /// Starts at 1.00 rather than decimal's default of 0, so an unset Rate reads 1.00.
        /// </summary>
        private decimal _rate = 1.00M;

        private string _item_name;
        private string _noVipPriceFlag;
        private string _stockFlag;
        private string _expire;
        private string _rule_no;
        private string _onlyPromSale;

        private string _eqSupcustNo;//供应商
        /// <summary>
        /// 查询业务发生日期小于本机构操作日期
        /// </summary>
        public string IsCompareOperDate
        {
            get;
            set;
        }
        /// <summary>
        /// 产品Id
        /// </summary>
        public string ProductId
        {
            get;
            set;
        }
        /// <summary>
        /// 允差比较字段名
        /// </summary>
        public string DecRateColName
        {
            get;
            set;
        }
        /// <summary>
        /// Independent of SupcustNo: each has its own field, so setting one leaves the other as it
        /// was.
        /// </summary>
        public string EqSupcustNo
        {
            get { return _eqSupcustNo; }
            set { _eqSupcustNo = value; }
        }
        /// <summary>
        /// The only field initialized to true, so IsDefault reads true on a new instance until a
        /// caller clears it.
        /// </summary>
        private bool _isDefault = true;
    }
}
