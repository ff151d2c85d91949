using System.Collections.Generic;

namespace JALVINO.SH.Service.DTO
{
    /// <summary>
    /// 生活+商户端公共DTO
    /// </summary>
    public class MchCommonQueryDTO
    {
        /// <summary>
        /// 主295编号
        /// </summary>
        public long merchantId { get; set; }

        /// <summary>
        /// 门店编号
        /// </summary>
        public string branchNo { get; set; }

        public string paramData { get; set; }
    }

    /// <summary>
    /// 生活+商户端公共DTO（192（小数））
    /// </summary>
    public class ReMchCommonQueryDecDTO : ReVipInfoDTO
    {
        public MemberCommonInfoDecDTO dataInfo { get; set; }
    }

    /// <summary>
    /// 生活+商户端公共DTO（192（小数列表））
    /// </summary>
    public class ReMchCommonQueryDecLstDTO : ReVipInfoDTO
    {
        public List<MemberCommonInfoDecDTO> dataInfo { get; set; }
    }

    public class MemberCommonInfoDTO
    {
        private decimal _accruedScore = 0;

        /// <summary>
        /// 累计积分
        /// </summary>
        public decimal accruedScore
        {
            get { return _accruedScore; }
            set { _accruedScore = value; }
        }

        private int _balance = 0;

        /// <summary>
        /// 余额
        /// </summary>
        public int balance
        {
            get { return _balance; }
            set { _balance = value; }
        }

        private int _branchId = 0;

        /// <summary>
        /// 开卡门店ID
        /// </summary>
        public int branchId
        {
            get { return _branchId; }
            set { _branchId = value; }
        }

        /// <summary>
        /// 开卡门店名称
        /// </summary>
        public string branchName { get; set; }

        /// <summary>
        /// 开卡门店编号
        /// </summary>
        public string branchNo { get; set; }

        /// <summary>
        /// 到期日
        /// </summary>
        public string endDate { get; set; }

        private decimal _haveUsedScore = 0;

        /// <summary>
        /// 已用积分
        /// </summary>
        public decimal haveUsedScore
        {
            get { return _haveUsedScore; }
            set { _haveUsedScore = value; }
        }

        private long _id = 0;

        /// <summary>
        /// ID
        /// </summary>
        public long id
        {
            get { return _id; }
            set { _id = value; }
        }

        private long _levelId = 0;

        /// <summary>
        /// 等级ID
        /// </summary>
        public long levelId
        {
            get { return _levelId; }
            set { _levelId = value; }
        }

        /// <summary>
        /// 等级名称
        /// </summary>
        public string levelName { get; set; }

        public string levelNo { get; set; }

        /// <summary>
        /// 会员手机号
        /// </summary>
        public string memberMobile { get; set; }

        /// <summary>
        /// 会员姓名
        /// </summary>
        public string memberName { get; set; }

        /// <summary>
        /// 会员卡号
        /// </summary>
        public string cardNo { get; set; }

        /// <summary>
        /// 会员头像
        /// </summary>
        public string memberPortrait { get; set; }

        private long _merchantId = 0;

        /// <summary>
        /// 主295编号
        /// </summary>
        public long merchantId
        {
            get { return _merchantId; }
            set { _merchantId = value; }
        }

        /// <summary>
        /// 优惠折扣
        /// </summary>
        public int preferentialDiscount { get; set; }

        /// <summary>
        /// 优惠项目
        /// </summary>
        public string preferentialItem { get; set; }

        /// <summary>
        /// 优惠方式
        /// </summary>
        public int preferentialWay { get; set; }

        /// <summary>
        /// 返点金额
        /// </summary>
        public int rebateAmount { get; set; }

        /// <summary>
        /// 返点余额
        /// </summary>
        public int rebateBalance { get; set; }

        /// <summary>
        /// 充值金额
        /// </summary>
        public int rechargeAmount { get; set; }

        /// <summary>
        /// 充值余额
        /// </summary>
        public int rechargeBalance { get; set; }

        /// <summary>
        /// 开始日
        /// </summary>
        public string startDate { get; set; }

        private int _status = 0;

        /// <summary>
        /// 状态
        /// </summary>
        public int status
        {
            get { return _status; }
            set { _status = value; }
        }

        private decimal _surplusScore = 0;

        /// <summary>
        /// 剩余积分
        /// </summary>
        public decimal surplusScore
        {
            get { return _surplusScore; }
            set { _surplusScore = value; }
        }
    }

    /// <summary>
    /// 生活+商户端公共返回DTO（为了兼容192的小数）
    /// </summary>
    public class MemberCommonInfoDecDTO : MemberCommonInfoDTO
    {
        private decimal _balance = 0;

        /// <summary>
        /// 余额
        /// </summary>
        public new decimal balance
        {
            get { return _balance; }
            set { _balance = value; }
        }

        private decimal _rebateAmount = 0;

        /// <summary>
        /// 返点金额
        /// </summary>
        public new decimal rebateAmount
        {
            get { return _rebateAmount; }
            set { _rebateAmount = value; }
        }

        private decimal _rebateBalance = 0;

        /// <summary>
        /// 返点余额
        /// </summary>
        public new decimal rebateBalance
        {
            get { return _rebateBalance; }
            set { _rebateBalance = value; }
        }

        private decimal _rechargeAmount = 0;

        /// <summary>
        /// 充值金额
        /// </summary>
        public new decimal rechargeAmount
        {
            get { return _rechargeAmount; }
            set { _rechargeAmount = value; }
        }

        private decimal _rechargeBalance = 0;

        /// <summary>
        /// 充值余额
        /// </summary>
        public new decimal rechargeBalance
        {
            get { return _rechargeBalance; }
            set { _rechargeBalance = value; }
        }

        private decimal _scoredConsumeQuantity = 0;

        /// <summary>
        /// 积分消费数量
        /// </summary>
        public decimal scoredConsumeQuantity
        {
            get { return _scoredConsumeQuantity; }
            set { _scoredConsumeQuantity = value; }
        }

        private decimal _financeConsumeQuantity = 0;

        /// <summary>
        /// 充值消费数量
        /// </summary>
        public decimal financeConsumeQuantity
        {
            get { return _financeConsumeQuantity; }
            set { _financeConsumeQuantity = value; }
        }

        private decimal _limitQuantity = 0;

        /// <summary>
        /// 限制用量
        /// </summary>
        public decimal limitQuantity
        {
            get { return _limitQuantity; }
            set { _limitQuantity = value; }
        }

        /// <summary>
        /// 会员生日
        /// </summary>
        public string memberBirthday { get; set; }

        private int _scoredAbility = 0;

        /// <summary>
        /// 积分使用能力 0不可用积分 1可以扣积分
        /// </summary>
        public int scoredAbility
        {
            get { return _scoredAbility; }
            set { _scoredAbility = value; }
        }

        private int _financeAbility = 0;

        /// <summary>
        /// 充值使用能力 0不可用充值 1可以扣充值
        /// </summary>
        public int financeAbility
        {
            get { return _financeAbility; }
            set { _financeAbility = value; }
        }
    }

    /// <summary>
    /// 门店端积分变更DTO
    /// </summary>
    public class MemberScoredOrderInputDTO
    {

        /// <summary>
        /// 金额
        /// </summary>
        public decimal amount { get; set; }

        /// <summary>
        /// 门店编码
        /// </summary>
        public string branchNo { get; set; }

        /// <summary>
        /// 会员卡卡号
        /// </summary>
        public string cardNo { get; set; }

        /// <summary>
        /// 积分收支说明
        /// </summary>
        public string description { get; set; }

        /// <summary>
        /// 是否启动积分消费限量验证
        /// </summary>
        public int limitQuantityFlag { get; set; }

        /// <summary>
        /// 主单号
        /// </summary>
        public string mainOrderNo { get; set; }

        /// <summary>
        /// 主295编号
        /// </summary>
        public long merchantId { get; set; }

        /// <summary>
        /// 操作人
        /// </summary>
        public string operateBy { get; set; }

        /// <summary>
        /// 操作编号
        /// </summary>
        public string operateId { get; set; }

        /// <summary>
        /// 操作订单号
        /// </summary>
        public string operateOrderNo { get; set; }

        /// <summary>
        /// 操作类型 1收 0支
        /// </summary>
        public int operateSubType { get; set; }

        /// <summary>
        /// 操作时间
        /// </summary>
        public string operateTime { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }

        /// <summary>
        /// 积分
        /// </summary>
        public decimal scored { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public int status { get; set; }
    }
}
