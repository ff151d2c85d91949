namespace PubConsole.YunVip
{
    // Codes the cloud-member service uses in its requests and answers (YunVip files compare and
    // send them as int). Values follow the comments in YunVipBll/YunMember: operateType 1 充值
    // 2 消费 3 退款; operateSubType 101 充值, 103 积分转储值, 104 充值赠送.

    /// <summary>卡状态</summary>
    public enum YunVipType
    {
        YBKJZT_ZC = 1,   //正常
        YBKJZT_YBF = 2,  //已报废
        YBKJZT_YSS = 3,  //已遗失
        YBKJZT_YSX = 4,  //已失效
        YBKJZT_YZX = 5   //已注销
    }

    /// <summary>卡/订单状态</summary>
    public enum YunVipStatus
    {
        Normal = 1,
        Stop = 2,
        Success = 1
    }

    /// <summary>操作类型</summary>
    public enum YunVipOperateType
    {
        refill = 1,  //充值
        Consume = 2, //消费
        Refund = 3   //退款
    }

    /// <summary>操作子类型</summary>
    public enum YunVipOperateSubType
    {
        Saving = 101,                 //充值
        FanSaving = 102,              //反充值
        ScoreToSaving = 103,          //积分转储值
        SalesGetScore = 105,          //消费得积分
        SavingToScore = 106,          //储值得积分
        TransactionConsumption = 201, //交易消费
        ScoreToAmt = 202,             //积分兑现金
        SavingRefund = 301            //储值退款
    }

    /// <summary>充值支付方式</summary>
    public enum YunVipAddAmtType
    {
        cash = 1,
        creditCard = 2,
        vipAccount = 3,
        WXZ = 4,
        ZFB = 5,
        Sup = 6,
        SWX = 7,
        SZF = 8,
        ZZF = 9,
        SHP = 10,
        YinLianPos = 11
    }

    /// <summary>是否受限量控制</summary>
    public enum YunVipIsNoLimitQuantity
    {
        NO = 0,
        YES = 1
    }

    public enum YunVipYesOrNo
    {
        No = 0,
        Yes = 1
    }

    public enum YunMemberSex
    {
        Man = 1,
        Woman = 2
    }

    public enum YunMemberBth
    {
        No = 0,
        Yes = 1
    }

    /// <summary>婚姻状况; 本地代码 = 云端值 - 1, OTHER 为 "0"</summary>
    public enum YunMemberMarriage
    {
        OTHER = 0,
        Single = 1,
        Marriage = 2,
        Widowed = 3,
        widowed = 4,
        other = 5
    }

    public enum YunBloodType
    {
        OTHER = 0
    }

    public enum YunSalaryLevel
    {
        OTHER = 0
    }

    public enum YunMemberCertType
    {
        IDCard = 1
    }

    public enum YunMemberIsImproved
    {
        No = 0,
        Yes = 1
    }

    public enum YunMemberVIPStatus
    {
        Normal = 1
    }

    /// <summary>授权平台</summary>
    public enum ReVipType
    {
        Bravetia = 1
    }

    /// <summary>管理员类型</summary>
    public enum ReOperType
    {
        Store = 2
    }

    /// <summary>授权对象</summary>
    public enum ReMemberType
    {
        ZT = 1
    }

    public enum ReSexType
    {
        Unknown = 0,
        Male = 1,
        Female = 2
    }

    public enum ReStateType
    {
        NoStatus = 0,
        InUse = 1,
        StopUsing = 2
    }
}
