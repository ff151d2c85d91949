using System;
using System.Collections.Generic;

namespace PubConsole.YunVip
{
    // Cloud-member (YunVip) records and requests the YunVip files use and the first commit lacks:
    // the local member tables (t_zt_*) and the request bodies sent through YunVip.AuthenticationAES.
    // Amounts in requests are in cents, times in the service's millisecond time stamps (strings).

    /// <summary>
    /// 会员档案 (本地表示)
    /// </summary>
    public class t_zt_vip_info
    {
        public string vip_no { get; set; }
        public string card_flowno { get; set; }
        public string vip_name { get; set; }
        public string type_no { get; set; }
        public string branch_no { get; set; }
        public string status { get; set; }
        public string vip_sex { get; set; }
        public DateTime? start_date { get; set; }
        public DateTime? end_date { get; set; }
        public DateTime? birthday { get; set; }
        public string bth_flag { get; set; }
        public string mobile { get; set; }
        public string father_card { get; set; }
        public string recommend_card { get; set; }
        public int limit_qty { get; set; }
        public decimal vip_tax { get; set; }
        public string oper_id { get; set; }
        public DateTime? oper_date { get; set; }
        public string acc_flag { get; set; }
        public string saving_flag { get; set; }
        public string social_id { get; set; }
        public string marriage { get; set; }
        public string nation { get; set; }
        public string vip_tel { get; set; }
        public string vip_email { get; set; }
        public string vip_add { get; set; }
        public string blood_type { get; set; }
        public string homeplace { get; set; }
        public string reg_place { get; set; }
        public string live_place { get; set; }
        public string salary_level { get; set; }
        public string duty { get; set; }
        public string height { get; set; }
        public string weight { get; set; }
        public string degree { get; set; }
        public string favor { get; set; }
        public string vip_zip { get; set; }
        public string company { get; set; }
        public int bindRealCard { get; set; }
        public string memo { get; set; }
        public decimal acc_integral { get; set; }
        public decimal sum_salenum { get; set; }
        public decimal sum_deductionnum { get; set; }
        public decimal pay_qty { get; set; }
        public decimal pay_sumamt { get; set; }
        public decimal residual_amt { get; set; }
        public decimal rechargeAmount { get; set; }
        public decimal rechargeBalance { get; set; }
        public decimal rebateBalance { get; set; }
        public string rebateEndDate { get; set; }
    }

    /// <summary>
    /// 会员积分流水
    /// </summary>
    public class t_zt_vip_acc_flow
    {
        public string flow_no { get; set; }
        public string vip_no { get; set; }
        public string branchNo { get; set; }
        public string oper_type { get; set; }
        public decimal acc_num { get; set; }
        public decimal after_num { get; set; }
        public decimal sale_amt { get; set; }
        public int scoredOrderFlag { get; set; }
        public string oper_id { get; set; }
        public string memo { get; set; }
    }

    /// <summary>
    /// 会员储值流水
    /// </summary>
    public class t_zt_vip_recharge_flow
    {
        public string flow_no { get; set; }
        public string vip_no { get; set; }
        public string branch_no { get; set; }
        public string oper_type { get; set; }
        public string pay_way { get; set; }
        public decimal add_amt { get; set; }
        public decimal pay_amt { get; set; }
        public decimal giv_amt { get; set; }
        public decimal giv_acc { get; set; }
        public int cleanRebateFlag { get; set; }
        public string rebateEndDate { get; set; }
        public string oper_id { get; set; }
        public string memo { get; set; }
    }

    /// <summary>
    /// 按卡类型列出的会员
    /// </summary>
    public class VipInfoByCardType
    {
        public string vip_no { get; set; }
        public string card_flowno { get; set; }
        public string vip_name { get; set; }
        public string type_no { get; set; }
        public string branch_no { get; set; }
        public string status { get; set; }
        public string vip_sex { get; set; }
        public DateTime? start_date { get; set; }
        public DateTime? end_date { get; set; }
        public DateTime? birthday { get; set; }
        public string bth_flag { get; set; }
        public string mobile { get; set; }
        public string issuedDate { get; set; }
        public int bindRealCard { get; set; }
        public decimal rechargeBalance { get; set; }
        public decimal rebateBalance { get; set; }
        public DateTime? rebateEndDate { get; set; }
    }

    /// <summary>
    /// 会员详细资料 (云端)
    /// </summary>
    public class VipMemberInfo
    {
        public string memberName { get; set; }
        public int memberSex { get; set; }
        public string memberBirthday { get; set; }
        public int birthFlag { get; set; }
        public string certNo { get; set; }
        public int marriage { get; set; }
        public string nation { get; set; }
        public string telephone { get; set; }
        public string email { get; set; }
        public string address { get; set; }
        public string bloodType { get; set; }
        public string birthPlace { get; set; }
        public string registerPlace { get; set; }
        public string livePlace { get; set; }
        public string salaryLevel { get; set; }
        public string duty { get; set; }
        public string height { get; set; }
        public string weight { get; set; }
        public string degree { get; set; }
        public string hobby { get; set; }
        public string postcode { get; set; }
        public string company { get; set; }
    }

    /// <summary>
    /// 更新会员详细资料入参
    /// </summary>
    public class MemberInfoParam : VipMemberInfo
    {
        public long merchantId { get; set; }
        public string memberAccount { get; set; }
        public string memberMobile { get; set; }
        public int memberStatus { get; set; }
        public int certType { get; set; }
        public int featureFlag { get; set; }
        public string remark { get; set; }
        public string updatedBy { get; set; }
    }

    /// <summary>
    /// 会员卡与会员资料一并更新入参
    /// </summary>
    public class UpdateMemberParam
    {
        public long merchantId { get; set; }
        public string memberAccount { get; set; }
        public string cardNo { get; set; }
        public string branchNo { get; set; }
        public string levelNo { get; set; }
        public int allowEdit { get; set; }
        public int status { get; set; }
        public int limitQuantity { get; set; }
        public string memberName { get; set; }
        public int memberSex { get; set; }
        public string memberMobile { get; set; }
        public string company { get; set; }
        public string remark { get; set; }
        public string updatedBy { get; set; }
        public string updatedTime { get; set; }
        public MemberInfoParam memberInfo { get; set; }
    }

    /// <summary>
    /// 修改会员卡状态 / 绑定实体卡入参
    /// </summary>
    public class UpdateVipParam
    {
        public long merchantId { get; set; }
        public string cardNo { get; set; }
        public int status { get; set; }
    }

    /// <summary>
    /// 新增会员入参
    /// </summary>
    public class RegVipOfflineParam
    {
        public long merchantId { get; set; }
        public string branchNo { get; set; }
        public string cardNo { get; set; }
        public string cardFaceNo { get; set; }
        public string levelNo { get; set; }
        public string memberAccount { get; set; }
        public string memberName { get; set; }
        public int memberSex { get; set; }
        public string memberMobile { get; set; }
        public string memberBirthday { get; set; }
        public int birthFlag { get; set; }
        public string startDate { get; set; }
        public string endDate { get; set; }
        public int status { get; set; }
        public int limitQuantity { get; set; }
        public string parentCardNo { get; set; }
        public string @operator { get; set; }
        public AppAccountInfo appAccount { get; set; }
    }

    /// <summary>
    /// 储值资金订单入参 (充值、消费)
    /// </summary>
    public class FinanceOrderAddParam
    {
        public long merchantId { get; set; }
        public string branchNo { get; set; }
        public string cardNo { get; set; }
        public long amount { get; set; }
        public long rechargeAmount { get; set; }
        public long rebateAmount { get; set; }
        public long pettyAmount { get; set; }
        public string rebateEndDate { get; set; }
        public int cleanRebateFlag { get; set; }
        public int limitQuantityFlag { get; set; }
        public int operateType { get; set; }
        public int operateSubType { get; set; }
        public string operateOrderNo { get; set; }
        public string operateTime { get; set; }
        public string operateBy { get; set; }
        public string operateId { get; set; }
        public int payWay { get; set; }
        public int status { get; set; }
        public string description { get; set; }
        public string remark { get; set; }
    }

    /// <summary>
    /// 储值资金订单入参, 带操作员名称
    /// </summary>
    public class FinanceOrderAddParamDTO : FinanceOrderAddParam
    {
        public string operateName { get; set; }
    }

    /// <summary>
    /// 批量充值的一行
    /// </summary>
    public class BatchRechargeItem
    {
        public string cardNo { get; set; }
        public decimal add_amt { get; set; }
        public decimal pay_amt { get; set; }
        public string pay_way { get; set; }
        public int cleanRebateFlag { get; set; }
        public string memo { get; set; }
    }

    /// <summary>
    /// 批量充值入参 (本地)
    /// </summary>
    public class BatchRechargeParam
    {
        public string branchNo { get; set; }
        public string operId { get; set; }
        public List<BatchRechargeItem> paramObjList { get; set; }
    }

    /// <summary>
    /// 批量充值请求
    /// </summary>
    public class BatchRechargeRequest
    {
        public long merchantId { get; set; }
        public List<FinanceOrderAddParam> paramObjList { get; set; }
    }

    /// <summary>
    /// 积分订单入参
    /// </summary>
    public class ScoredOrderAddRequest
    {
        public long merchantId { get; set; }
        public string branchNo { get; set; }
        public string cardNo { get; set; }
        public decimal scored { get; set; }
        public long amount { get; set; }
        public int scoredOrderFlag { get; set; }
        public int limitQuantityFlag { get; set; }
        public int operateType { get; set; }
        public int operateSubType { get; set; }
        public string mainOrderNo { get; set; }
        public string operateOrderNo { get; set; }
        public string operateTime { get; set; }
        public string operateBy { get; set; }
        public int status { get; set; }
        public string description { get; set; }
    }

    /// <summary>
    /// 批量积分订单请求
    /// </summary>
    public class ScoredOrderAddListRequest
    {
        public long merchantId { get; set; }
        public List<ScoredOrderAddRequest> paramObjList { get; set; }
    }

    /// <summary>
    /// 积分转储值入参
    /// </summary>
    public class ScoredToChargeAddParam
    {
        public string branchNo { get; set; }
        public string cardNo { get; set; }
        public decimal scored { get; set; }
        public long amount { get; set; }
        public long rechargeAmount { get; set; }
        public int scoredOrderFlag { get; set; }
        public string mainOrderNo { get; set; }
        public string operateTime { get; set; }
        public string operateBy { get; set; }
        public string remark { get; set; }
    }

    /// <summary>
    /// 批量积分转储值请求
    /// </summary>
    public class ScoredToChargeListRequest
    {
        public long merchantId { get; set; }
        public List<ScoredToChargeAddParam> paramObjList { get; set; }
    }

    /// <summary>
    /// 会员分页查询入参
    /// </summary>
    public class pageMemberBase
    {
        public long merchantId { get; set; }
        public string levelNo { get; set; }
        public string[] levelNoList { get; set; }
        public int pageNum { get; set; }
        public int pageSize { get; set; }
        public int sortField { get; set; }
        public int sortMode { get; set; }
        public int status { get; set; }
    }

    /// <summary>
    /// 会员储值账户分页
    /// </summary>
    public class PageAccountViewDTO : ReVipDTOBase
    {
        public List<FinanceAccountView> records { get; set; }
        public int total { get; set; }
    }

    /// <summary>
    /// 会员储值账户 (分页行)
    /// </summary>
    public class FinanceAccountView
    {
        public string cardNo { get; set; }
        public string cardFaceNo { get; set; }
        public string memberName { get; set; }
        public string memberMobile { get; set; }
        public string levelNo { get; set; }
        public string branchNo { get; set; }
        public int status { get; set; }
        public string issuedDate { get; set; }
        public long rechargeBalance { get; set; }
        public long rebateBalance { get; set; }
        public string rebateEndDate { get; set; }
    }

    /// <summary>
    /// 储值订单应答, 带验签字段 (AddFinanceOrder 用 orderId+mainOrderNo+operateOrderNo+商户密钥 的 MD5 验签)
    /// </summary>
    public class YunSignVipDTO : ReVipInfoDTO
    {
        public string orderId { get; set; }
        public string mainOrderNo { get; set; }
        public string operateOrderNo { get; set; }
        public string signature { get; set; }
    }

    /// <summary>
    /// 更新商户产品版本号入参 (商户号放在 id)
    /// </summary>
    public class UpdateMerchantInfoNoParam
    {
        public long id { get; set; }
        public string version { get; set; }
    }
}
