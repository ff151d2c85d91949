using System;
using System.Collections.Generic;

namespace PubConsole.YunVip
{
    /// <summary>
    /// Response wrapper whose dataInfo holds a list of cards. Deserialization matches JSON keys to
    /// these lower-camel property names, so renaming a property silently leaves it unfilled.
    /// </summary>
    public class ReVipInfoListVO : ReVipInfoDTO
    {
        /// <summary>
        /// This is null when the payload carries no dataInfo key. Callers should test for null as
        /// well as for an empty list.
        /// </summary>
        public List<VipInfoVO> dataInfo{ get; set; }
    }

    /// <summary>
    /// Single-card form of ReVipInfoListVO. The same dataInfo key carries one object here instead
    /// of an array, so the two types are not interchangeable for one response.
    /// </summary>
    public class ReVipInfoVO : ReVipInfoDTO
    {
        public VipInfoVO dataInfo { get; set; }

    }

    /// <summary>
    /// Member card record as the service sends it. Every date and time field is kept as a raw
    /// string, so any parsing or comparison is left to the caller.
    /// </summary>
    public class VipInfoVO
    {

        public string cardNo { get; set; }

        public string cardFaceNo { get; set; }

        public string branchNo { get; set; }

        public string branchName { get; set; }

        /// <summary>
        /// Numeric ids are long because the service ids may exceed the int range. Keep them long
        /// when copying them into other models.
        /// </summary>
        public long branchId { get; set; }

        /// <summary>
        /// Non-nullable ints and longs come back as 0 when the key is absent. A 0 here cannot be
        /// told apart from an explicit 0.
        /// </summary>
        public int bindRealCard { get; set; }

        public string createdBy { get; set; }

        public string createdTime { get; set; }

        public int deleted { get; set; }

        public long id { get; set; }

        public string endDate { get; set; }

        public long levelId { get; set; }

        public string levelName { get; set; }

        public string levelNo { get; set; }

        public string memberAccount { get; set; }

        public string operateId { get; set; }
        /// <summary>
        /// 成为会员的时间
        /// </summary>
        public string operateDate { get; set; }
        public string parentCardNo { get; set; }

        /// <summary>
        /// The password and salt travel together in this payload. Whatever uses them needs both
        /// taken from the same record.
        /// </summary>
        public string password { get; set; }

        public string recommendId { get; set; }

        public string remark { get; set; }

        public string salt { get; set; }
        /// <summary>
        /// 成为会员的时间
        /// </summary>
        public string startDate { get; set; }

        public string updatedBy { get; set; }

        public string updatedTime { get; set; }

        public int limitQuantity { get; set; }

        public int memberFee { get; set; }

        public long memberId { get; set; }

        public int memberSource { get; set; }

        public long merchantId { get; set; }

        public long parentCardId { get; set; }

        public int status { get; set; }

        public string memberMobile { get; set; }

        public string memberName { get; set; }

    }

    /// <summary>
    /// Merchant profile. parentMerchantId and platformId are strings here even though id is a long,
    /// so converting between them needs an explicit parse.
    /// </summary>
    public class MerchantInfoDTO
    {
        /// <summary>
        /// 经理账号
        /// </summary>
        public string managerAccount { get; set; }
        /// <summary>
        /// 经理姓名
        /// </summary>
        public string managerName { get; set; }
        /// <summary>
        /// 地址
        /// </summary>
        public string address { get; set; }
        /// <summary>
        /// 加盟席位
        /// </summary>
        public int allianceSeats { get; set; }
        /// <summary>
        /// 会员卡项数量
        /// </summary>
        public int chainStore { get; set; }
        /// <summary>
        /// 联系人
        /// </summary>
        public string contact { get; set; }
        /// <summary>
        /// 联系人电话
        /// </summary>
        public string contactPhone { get; set; }
        /// <summary>
        /// 创建人
        /// </summary>
        public string createdBy { get; set; }
        /// <summary>
        /// ID
        /// </summary>
        public long id { get; set; }
        /// <summary>
        /// 商家手机
        /// </summary>
        public string merchantMobile { get; set; }
        /// <summary>
        /// 商家名称
        /// </summary>
        public string merchantName { get; set; }
        /// <summary>
        /// 状态(-1禁用 1正常)
        /// </summary>
        public int merchantStatus { get; set; }
        /// <summary>
        /// 父级id
        /// </summary>
        public string parentMerchantId { get; set; }
        /// <summary>
        /// 平台id
        /// </summary>
        public string platformId { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }
        /// <summary>
        /// 加密锁ID
        /// </summary>
        public string softDogId { get; set; }
        /// <summary>
        /// 更新人
        /// </summary>
        public string updatedBy { get; set; }
        /// <summary>
        /// 升级方式
        /// </summary>
        public string upgradeWay { get; set; }
        /// <summary>
        /// 加密私钥
        /// </summary>
        public string privateSecretKey { get; set; }
        /// <summary>
        /// 私钥偏移
        /// </summary>
        public string privateSecretOffset { get; set; }
        /// <summary>
        /// 加密锁id
        /// </summary>
        public string softwareNo { get; set; }
    }

    /// <summary>
    /// Response to creating a merchant. The key and offset come back alongside the new id, so keep
    /// all three from the same response together.
    /// </summary>
    public class ReCreateMerchantInfoDTO : ReVipInfoDTO
    {
        public ReCreateMerchantDTO dataInfo { get; set; }
    }

    /// <summary>
    /// Only these four fields are read from the creation reply. Other keys in the reply are ignored
    /// when it is deserialized.
    /// </summary>
    public class ReCreateMerchantDTO
    {
        public long id { get; set; }
        /// <summary>
        /// 商家名称
        /// </summary>
        public string merchantName { get; set; }
        /// <summary>
        /// 加密私钥
        /// </summary>
        public string privateSecretKey { get; set; }
        /// <summary>
        /// 私钥偏移
        /// </summary>
        public string privateSecretOffset { get; set; }
    }

    public class ValidBrandDTO
    {
        /// <summary>
        /// 联系电话（登录账号）
        /// </summary>
        public string contactPhone { get; set; }
    }

    public class GetBranchDTO
    {
        /// <summary>
        /// 门店号
        /// </summary>
        public string code { get; set; }
        /// <summary>
        /// 联系电话（登录账号）
        /// </summary>
        public string contactPhone { get; set; }

    }

    /// <summary>
    /// agentSaleSettlementMode and enableWcfMode sit beside dataInfo rather than inside it. Read
    /// them from this wrapper, not from MerchantInfoDTO.
    /// </summary>
    public class ReMerchantInfoDTO : ReVipInfoDTO
    {
        public string agentSaleSettlementMode { get; set; }
        public bool enableWcfMode { get; set; }

        public MerchantInfoDTO dataInfo { get; set; }
    }

    /// <summary>
    /// 直营门店
    /// </summary>
    public class BranchInfoDTO
    {
        public long merchantId { get; set; }
        public List<BranchVipDTO> paramObjList { get; set; }

        /// <summary>
        /// The list is created up front so that callers can Add without a null check. A batch with
        /// no entries serializes as an empty array rather than null.
        /// </summary>
        public BranchInfoDTO()
        {
            paramObjList = new List<BranchVipDTO>();
        }
    }

    /// <summary>
    /// Branch entry within the batch. id, createdTime and updatedTime are plain values, so an unset
    /// id goes out as 0 and unset strings as null.
    /// </summary>
    public class BranchVipDTO
    {
        /// <summary>
        /// 管理模式
        /// </summary>
        public int manageModel { get; set; }
        /// <summary>
        /// 所属商家
        /// </summary>
        public long merchantId { get; set; }
        /// <summary>
        /// 地址
        /// </summary>
        public string address { get; set; }
        /// <summary>
        /// 地区代码
        /// </summary>
        public string areaCode { get; set; }
        /// <summary>
        /// 分支机构名称
        /// </summary>
        public string branchName { get; set; }
        /// <summary>
        /// 分支机构号
        /// </summary>
        public string branchNo { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public int branchStatus { get; set; }
        /// <summary>
        /// 类型字典(字典条目branch.type)
        /// </summary>
        public int branchType { get; set; }
        public long id { get; set; }
        /// <summary>
        /// 联系人
        /// </summary>
        public string contact { get; set; }
        /// <summary>
        /// 联系人电话
        /// </summary>
        public string contactPhone { get; set; }
        public string createdBy { get; set; }
        public string createdTime { get; set; }
        /// <summary>
        /// 收费账户
        /// </summary>
        public string payAccount { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }
        public string updatedBy { get; set; }
        public string updatedTime { get; set; }

    }

    /// <summary>
    /// Payload for franchise customer details. This shape uses cust* names rather than the
    /// merchant* names used in MerchantInfoDTO.
    /// </summary>
    public class CustInfoParm
    {
        ///<summary>
        /// 加盟连锁企业名称
        ///</summary>
        public string custName { get; set; }
        ///<summary>
        /// 加盟连锁电话
        ///</summary>
        public string custPhone { get; set; }
        ///<summary>
        /// 加盟连锁联系人
        ///</summary>
        public string custMan { get; set; }
        ///<summary>
        /// 加盟连锁地址
        ///</summary>
        public string custAddress { get; set; }
        ///<summary>
        /// 加密卡号
        ///</summary>
        public string custDogid { get; set; }
        ///<summary>
        /// 操作人
        ///</summary>
        public string operId { get; set; }
        ///<summary>
        /// 商家状态
        ///</summary>
        public int merchantStatus { get; set;}
    }

    /// <summary>
    /// Wrapper whose list sits under the key "data", not "dataInfo" as in the Re* responses.
    /// </summary>
    public class BranchList
    {
        public List<BranchInfoParm> data { get; set; }
    }

    public class BranchInfoParm
    {
        ///<summary>
        /// 分支机构号
        ///</summary>
        public string branchNo { get; set; }
        ///<summary>
        /// 分支机构名称
        ///</summary>
        public string branchName { get; set; }
        ///<summary>
        /// 行业类型
        ///</summary>
        public string tradeType { get; set; }
        ///<summary>
        /// 分支机构地址
        ///</summary>
        public string branchAddress { get; set; }
        ///<summary>
        /// 联系人
        ///</summary>
        public string branchMan { get; set; }
        ///<summary>
        /// 联系电话
        ///</summary>
        public string branchTel { get; set; }
        ///<summary>
        /// 备注
        ///</summary>
        public string memo { get; set; }
        ///<summary>
        /// 操作人
        ///</summary>
        public string operId { get; set; }
    }

    /// <summary>
    /// Bulk import of managers for one merchant. Each entry also has its own merchantId, which is
    /// filled separately from this one.
    /// </summary>
    public class ManagerImportParam
    {
        /// <summary>
        /// 经理信息集
        /// </summary>
        public List<ManagerImportData> managerInfoList { get; set; }
        /// <summary>
        /// 加盟商id
        /// </summary>
        public long merchantId { get; set; }
    }
    /// <summary>
    /// createdBy is a long here, while other models hold createdBy as a string. Values copied
    /// between them need converting.
    /// </summary>
    public class ManagerImportData
    {
        /// <summary>
        /// 机构编号
        /// </summary>
        public string branchNo { get; set; }
        /// <summary>
        /// 创建人
        /// </summary>
        public long createdBy { get; set; }
        /// <summary>
        /// 邮箱
        /// </summary>
        public string email { get; set; }
        public long id { get; set; }
        /// <summary>
        /// 账号
        /// </summary>
        public string managerAccount { get; set; }
        /// <summary>
        /// 姓名
        /// </summary>
        public string managerName { get; set; }
        /// <summary>
        /// 1门店经理
        /// </summary>
        public int managerType { get; set; }
        public long merchantId { get; set; }
        /// <summary>
        /// 手机
        /// </summary>
        public string mobile { get; set; }
        /// <summary>
        /// 默认数据权限0品牌全部（默认）1机构2分支机构
        /// </summary>
        public int permissionTarget { get; set; }
        /// <summary>
        /// 联系电话
        /// </summary>
        public string phone { get; set; }
        /// <summary>
        /// 头像
        /// </summary>
        public string photo { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }
        /// <summary>
        /// 性别
        /// </summary>
        public int sex { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public int state { get; set; }
    }

    public class UserList
    {
        public List<UserInfo> data { get; set; }
    }

    public class UserInfo
    {
        public string operId { get; set; }
        public string operName { get; set; }

        public string branchNo { get; set; }

        public string managerType { get; set; }

    }

    /// <summary>
    /// Single manager returned in dataInfo. It reuses the import shape, so fields the reply leaves
    /// out stay at their default values.
    /// </summary>
    public class ManagerRep: ReVipInfoDTO
    {
        public ManagerImportData dataInfo { get; set; }
    }

    /// <summary>
    /// Menu tree response. Only the top level sits in dataInfo; deeper levels hang off each node's
    /// children.
    /// </summary>
    public class ReResourcesDTO: ReVipInfoDTO
    {
        /// <summary>
        /// 菜单集
        /// </summary>
        public List<PermissionResourcesDTO> dataInfo { get; set; }
    }

    /// <summary>
    /// 菜单
    /// </summary>
    public class PermissionResourcesDTO
    {
        /// <summary>
        /// 引用的权限
        /// </summary>
        public string citedPermission { get; set; }
        /// <summary>
        /// 图标样式
        /// </summary>
        public string icon { get; set; }
        public long id { get; set; }
        /// <summary>
        /// 菜单地址
        /// </summary>
        public string menuUrl { get; set; }
        /// <summary>
        /// parentId repeats the nesting that children already expresses. A flat list can be rebuilt
        /// into a tree by matching it to id.
        /// </summary>
        public long parentId { get; set; }
        /// <summary>
        /// 资源名称
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 权限字符串
        /// </summary>
        public string permission { get; set; }
        ///<summary>
        /// 资源类型  0:菜单  1:按钮 2：一级菜单 -1功能权限  -2按键权限
        ///</summary>
        public int resourceType { get; set; }
        /// <summary>
        /// 权限分类
        /// </summary>
        public string permissionCategory { get; set; }
        /// <summary>
        /// 是否显示 0 不显示  1显示
        /// </summary>
        public int showFlag { get; set; }
        /// <summary>
        /// 排序
        /// </summary>
        public int sort { get; set; }
        /// <summary>
        /// 打开方式
        /// </summary>
        public string target { get; set; }
        /// <summary>
        /// 子节点
        /// </summary>
        public List<PermissionResourcesDTO> children { get; set; }
    }

    /// <summary>
    /// Teller grants are carried under the key "data". The element type keeps the snake_case table
    /// name so that the JSON keys line up.
    /// </summary>
    public class OperGrantList
    {
        public List< t_sys_oper_grant> data{ get; set; }
    }

    /// <summary>
    /// 柜员权限
    /// </summary>
    public class t_sys_oper_grant
    {
        public string grant0 { get; set; }

        public string grant1 { get; set; }

        public string grant2 { get; set; }

        public string grant3 { get; set; }

        public string grant4 { get; set; }

        public string grant5 { get; set; }

        public string grant6 { get; set; }
        public string grant7 { get; set; }

        public string grant8 { get; set; }

        public string grant9 { get; set; }

        public string change_flag { get; set; }

        public string other { get; set; }

        /// <summary>
        /// The nullable fields stay null when the source has no value, instead of taking a default
        /// date or zero.
        /// </summary>
        public Nullable<DateTime> change_date { get; set; }

        public Nullable<decimal> sel_count { get; set; }

        public Nullable<DateTime> sel_lastdate { get; set; }

        public string oper_id { get; set; }

        public string func_id { get; set; }
    }

    /// <summary>
    /// Assigns resources and roles to a manager account. Both arrays are sent as given, so a null
    /// array and an empty array may be treated differently by the service.
    /// </summary>
    public class ManagerAuthorityDTO
    {
        public string managerAccount { get; set; }
        public Int64 merchantId { get; set; }
        public int platformId { get; set; }
        public Int64[] resourceIdList { get; set; }
        public Int64[] roleIdList { get; set; }
        public string updatedBy { get; set; }
    }

    /// <summary>
    /// 统计查询会员账户服务入参
    /// </summary>
    public class pageMemberVipAccount
    {
        /// <summary>
        /// Nullable so that leaving it unset can be told apart from asking for 0. The int status
        /// field below has no such unset state, so it always filters, by 0 when unassigned.
        /// </summary>
        public int? bindRealCard { get; set; }
        /// <summary>
        /// 门店代码
        /// </summary>
        public string branchNo { get; set; }
        /// <summary>
        /// 截至日期 yyyyMMdd
        /// </summary>
        public string endDate { get; set; }
        /// <summary>
        /// 关键字： 会员卡号/会员姓名
        /// </summary>
        public string keyword { get; set; }
        /// <summary>
        /// 会员级别
        /// </summary>
        public string levelNo { get; set; }
        /// <summary>
        /// 加盟商ID
        /// </summary>
        public long merchantId { get; set; }
        /// <summary>
        /// 当前页
        /// </summary>
        public int pageNum { get; set; }
        /// <summary>
        /// 分页大小
        /// </summary>
        public int pageSize { get; set; }
        /// <summary>
        /// 排序字段(0:CardNo, 1:BranchNo, 2:memberId, 3:CardFaceNo, 4:MemberName, 5:MemberMobile, 6:LevelName, 7:StartDate, 8:EndDate, 9:Balance, 10:CreditPoints, 11:Status)
        /// </summary>
        public int sortField { get; set; }
        /// <summary>
        /// 排序方向(0:不排,1:正序, -1:倒序)
        /// </summary>
        public int sortMode { get; set; }
        /// <summary>
        /// 起始日期 yyyyMMdd
        /// </summary>
        public string startDate { get; set; }
        /// <summary>
        /// 起始位置
        /// </summary>
        public int startRow { get; set; }
        /// <summary>
        /// 状态（0：正常，1：挂失，2：退卡，3：作废）
        /// </summary>
        public int status { get; set; }
    }

    //statis/visitor/pageMemberVipAccount返回数据
    public class pageMemberVipResponse : ReVipDTOBase
    {
        /// <summary>
        /// Page echo from the service. total is the full match count, so the number of pages is
        /// (total + size - 1) / size; for example total 45 with size 20 gives 3 pages.
        /// </summary>
        public int current { get; set; }
        public List<VipInfoCheck> records { get; set; }

        public int size { get; set; }

        public int total { get; set; }
    }

    /// <summary>
    /// 统计查询会员账流水列表服务入参
    /// </summary>
    public class pageMemberVipSav
    {
        /// <summary>
        /// 门店代码
        /// </summary>
        public string branchNo { get; set; }
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string cardNo { get; set; }
        /// <summary>
        /// 截至日期 yyyyMMdd
        /// </summary>
        public string endDate { get; set; }
        /// <summary>
        /// 关键字： 会员卡号/会员姓名
        /// </summary>
        public string keyword { get; set; }
        /// <summary>
        /// 会员级别
        /// </summary>
        public long? levelId { get; set; }
        /// <summary>
        /// 加盟商ID
        /// </summary>
        public long merchantId { get; set; }
        /// <summary>
        /// 累计操作ID
        /// </summary>
        public string operateOrderNo { get; set; }
        /// <summary>
        /// 操作流水号
        /// </summary>
        public int? operateSubType { get; set; }
        /// <summary>
        /// 业务类型(1充值，2消费，3积分)
        /// </summary>
        public int? operateType { get; set; }
        /// <summary>
        /// 操作人
        /// </summary>
        public string @operator { get; set; }
        /// <summary>
        /// 业务来源
        /// </summary>
        public int? orderCategory { get; set; }
        /// <summary>
        /// 当前页
        /// </summary>
        public int pageNum { get; set; }
        /// <summary>
        /// 分页大小
        /// </summary>
        public int pageSize { get; set; }
        /// <summary>
        /// 起始日期 yyyyMMdd
        /// </summary>
        public string startDate { get; set; }
        /// <summary>
        /// 起始位置
        /// </summary>
        public int startRow { get; set; }
        public int dateType { get; set; }

        /// <summary>
        /// List form of the sub-type filter, sent alongside the single operateSubType. When set,
        /// both are sent.
        /// </summary>
        public int[] operateSubTypeList { get; set; }

        public int? orderOrigin { get; set; }
    }

    /// <summary>
    /// Filter block nested in an export request. It mirrors pageMemberVipSav and adds branchNos,
    /// businessType, filterPetty, remark and sort fields.
    /// </summary>
    public class exportMemberVipSavCondition
    {
        public string branchNo { get; set; }
        public string[] branchNos { get; set; }
        public int businessType { get; set; }
        public string cardNo { get; set; }
        public int dateType { get; set; }
        public string endDate { get; set; }
        public int filterPetty { get; set; }
        public string keyword { get; set; }
        public long? levelId { get; set; }
        public long merchantId { get; set; }
        public string operateOrderNo { get; set; }
        public int? operateSubType { get; set; }
        public int[] operateSubTypeList { get; set; }
        public int? operateType { get; set; }
        public string @operator { get; set; }
        public int? orderCategory { get; set; }
        public int? orderOrigin { get; set; }
        public int pageNum { get; set; }
        public int pageSize { get; set; }
        public string remark { get; set; }
        public int sortField { get; set; }
        public int sortMode { get; set; }
        public string startDate { get; set; }
        public int startRow { get; set; }
    }

    /// <summary>
    /// Export request. fileFieldMap pairs source field names with column captions, and the
    /// dictionary keys must be unique.
    /// </summary>
    public class exportMemberVipSavQuery
    {
        public exportMemberVipSavCondition conditionObject { get; set; }
        public Dictionary<string, string> fileFieldMap { get; set; }
        public string fileName { get; set; }
    }

   /// <summary>
   /// Reply that starts an export. The fileId and merchantId it returns are what
   /// downloadDataFileDTO sends back.
   /// </summary>
   public class exportReportFileDTO : ReVipDTOBase
    {
        public long fileId { get; set; }
        public string fileSign { get; set; }
        /// <summary>
        /// merchantId is an int in the file models but a long in the query models. A value outside
        /// the int range will not fit here.
        /// </summary>
        public int merchantId { get; set; }
        public int status { get; set; }
    }

    /// <summary>
    /// Status record for an exported file. processFailures and processMessage describe how
    /// processing went.
    /// </summary>
    public class findFileInfoDTO {
        public string createdTime { get; set; }
        public string fileName { get; set; }
        public string fileSign { get; set; }
        public string fileSuffix { get; set; }
        public long filterId { get; set; }
        public long id { get; set; }
        public int merchantId { get; set; }
        public int processFailures { get; set; }
        public string processMessage { get; set; }
        public int repeatSerial { get; set; }
        public int status { get; set; }
   }

    public class downloadDataFileDTO
    {
        public int merchantId { get; set; }
        public long fileId { get; set;  }
    }

    /// <summary>
    /// Totals for one query. All money fields are long, so sums across records should also be
    /// accumulated in long to avoid overflow.
    /// </summary>
    public class StatTradeReport : ReVipDTOBase
    {
        public StatTradeReportData dataInfo { get; set; }
    }

    public class StatTradeReportData
    {
        public long amount { get; set; }
        /// <summary>
        /// 业务来源
        /// </summary>
        public int orderCategory { get; set; }
        public long pettyAmount { get; set; }
        public int quantity { get; set; }
        public long realAmount { get; set; }
        public long rebateAmount { get; set; }
    }

    /// <summary>
    /// 统计查询会员账流水列表服务入参
    /// </summary>
    public class pageMemberVipSavTot
    {
        /// <summary>
        /// 门店代码
        /// </summary>
        public string branchNo { get; set; }
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string cardNo { get; set; }
        /// <summary>
        /// 截至日期 yyyyMMdd
        /// </summary>
        public string endDate { get; set; }
        /// <summary>
        /// 关键字： 会员卡号/会员姓名
        /// </summary>
        public string keyword { get; set; }
        /// <summary>
        /// 会员级别
        /// </summary>
        public long? levelId { get; set; }
        /// <summary>
        /// 加盟商ID
        /// </summary>
        public long merchantId { get; set; }
        /// <summary>
        /// 累计操作ID
        /// </summary>
        public string operateOrderNo { get; set; }
        /// <summary>
        /// 操作流水号
        /// </summary>
        public int? operateSubType { get; set; }

        public int[] operateSubTypeList { get; set; }


        /// <summary>
        /// 业务类型(1充值，2消费，3积分)
        /// </summary>
        public int? operateType { get; set; }
        /// <summary>
        /// 操作人
        /// </summary>
        public string @operator { get; set; }
        /// <summary>
        /// 业务来源
        /// </summary>
        public int? orderCategory { get; set; }

        /// <summary>
        /// 业务来源
        /// </summary>
        public int? orderOrigin { get; set; }



        /// <summary>
        /// 当前页
        /// </summary>
        public int pageNum { get; set; }
        /// <summary>
        /// 分页大小
        /// </summary>
        public int pageSize { get; set; }
        /// <summary>
        /// 起始日期 yyyyMMdd
        /// </summary>
        public string startDate { get; set; }
        /// <summary>
        /// 起始位置
        /// </summary>
        public int startRow { get; set; }

        public int dateType { get; set; }

    }
    public class pageVipSavTotRet : ReVipDTOBase
    {
        public int current { get; set; }
        public List<pageMemberVipSavTotRet> records { get; set; }
        public int size { get; set; }
        public int total { get; set; }
    }

    /// <summary>
    /// Row of a totals page. The service supplies amounts already aggregated; nothing here
    /// recomputes them.
    /// </summary>
    public class pageMemberVipSavTotRet
    {
        /// <summary>
        /// 流水金额
        /// </summary>
        public long amount { get; set; }
        public long branchId { get; set; }
        public string branchName { get; set; }
        public string branchNo { get; set; }
        public string cardBuildTime { get; set; }
        public string cardFaceNo { get; set; }
        public string cardNo { get; set; }
        public long levelId { get; set; }
        public string levelName { get; set; }
        public string levelNo { get; set; }
        public string memberMobile { get; set; }
        public string memberName { get; set; }
        /// <summary>
        /// 业务来源
        /// </summary>
        public int orderCategory { get; set; }
        public long pettyAmount { get; set; }
        public int quantity { get; set; }
        public long realAmount { get; set; }
        public long rebateAmount { get; set; }
        public long rechargeQuantity { get; set; }

        public long rechargeAmount { get; set; }
        public long consumeRealAmount { get; set; }
        public long consumeAmount { get; set; }

        public long balance { get; set; }
    }

    /// <summary>
    /// Per-card totals page, with the same paging fields as pageVipSavTotRet. Its rows add
    /// consumeQuantity and do not include consumeAmount.
    /// </summary>
    public class PageVipSavCardTotRet : ReVipDTOBase
    {
        public int current { get; set; }
        public List<PageVipSavCardTotRetCrd> records { get; set; }
        public int size { get; set; }
        public int total { get; set; }
    }

    public class PageVipSavCardTotRetCrd
    {
        /// <summary>
        /// 流水金额
        /// </summary>
        public long amount { get; set; }
        public long branchId { get; set; }
        public string branchName { get; set; }
        public string branchNo { get; set; }
        public string cardBuildTime { get; set; }
        public string cardFaceNo { get; set; }
        public string cardNo { get; set; }
        public long levelId { get; set; }
        public string levelName { get; set; }
        public string levelNo { get; set; }
        public string memberMobile { get; set; }
        public string memberName { get; set; }
        /// <summary>
        /// 业务来源
        /// </summary>
        public int orderCategory { get; set; }
        public long pettyAmount { get; set; }
        public int quantity { get; set; }
        public long realAmount { get; set; }
        public long rebateAmount { get; set; }
        public long rechargeQuantity { get; set; }
        public long rechargeAmount { get; set; }
        public long consumeQuantity { get; set; }
        public long consumeRealAmount { get; set; }

        public long balance { get; set; }
    }

    public class StatsFundUseReport: ReVipDTOBase
    {
        public StatsFundUseData dataInfo { get; set; }
    }

    /// <summary>
    /// Fund usage summary. The recharge* and consume* groups split the totals by business type, for
    /// recharge and for consumption.
    /// </summary>
    public class StatsFundUseData {
        public long amount { get; set; }
        public long balance { get; set; }
        public long consumeAmount { get; set; }
        public long consumePettyAmount { get; set; }
        public int consumeQuantity { get; set; }
        public long consumeRealAmount { get; set; }
        public long consumeRebateAmount { get; set; }
        /// <summary>
        /// 业务来源
        /// </summary>
        public int orderCategory { get; set; }
        public long pettyAmount { get; set; }
        public int quantity { get; set; }
        public long realAmount { get; set; }
        public long rebateAmount { get; set; }
        public long rechargeAmount { get; set; }
        public long rechargePettyAmount { get; set; }
        public int rechargeQuantity { get; set; }
        public long rechargeRealAmount { get; set; }
        public long rechargeRebateAmount { get; set; }

    }

    //储值会员按门店统计 branchNo+page/size/
    public class BranchChargeSumRet : ReVipDTOBase
    {
        public int current { get; set; }
        public List<BranchChargeSumItem> records { get; set; }
        public int size { get; set; }
        public int total { get; set; }
    }

    public class BranchChargeSumItem{
        public string branchName { get; set; }
        public string branchNo { get; set; }
        /// <summary>
        /// 充值金额
        /// </summary>
        public long rechargeAmount { get; set; }
        public long rechargeRealAmount { get; set; }
        public long rechargeRebateAmount { get; set; }
        public long consumeAmount { get; set; }
        public long rebateAmount { get; set; }
    }

    /// <summary>
    /// 统计查询会员账户积分订单服务入参
    /// </summary>
    public class pageMemberVipAccScoredOrder
    {
        /// <summary>
        /// 门店代码
        /// </summary>
        public string branchNo { get; set; }
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string cardNo { get; set; }
        /// <summary>
        /// 截至日期 yyyyMMdd
        /// </summary>
        public string endDate { get; set; }
        /// <summary>
        /// 会员级别
        /// </summary>
        public long? levelId { get; set; }
        /// <summary>
        /// 加盟商ID
        /// </summary>
        public long merchantId { get; set; }
        /// <summary>
        /// 订单ID
        /// </summary>
        public string operateOrderNo { get; set; }
        /// <summary>
        /// 操作人
        /// </summary>
        public string @operator { get; set; }
        /// <summary>
        /// 当前页
        /// </summary>
        public int pageNum { get; set; }
        /// <summary>
        /// 分页大小
        /// </summary>
        public int pageSize { get; set; }
        /// <summary>
        /// 起始日期 yyyyMMdd
        /// </summary>
        public string startDate { get; set; }
        /// <summary>
        /// 起始位置
        /// </summary>
        public int startRow { get; set; }

        public int[] operateSubTypeList { get; set; }

        public int dateType { get; set; }
    }

    public class PageRepAccScoredOrder : ReVipDTOBase
    {
        public int current { get; set; }
        public List<AccScoredOrder> records { get; set; }
        public int size { get; set; }
        public int total { get; set; }
    }

    /// <summary>
    /// 积分订单实体类
    /// </summary>
    public class AccScoredOrder
    {
        public long accountId { get; set; }
        /// <summary>
        /// 消费金额
        /// </summary>
        public long amount { get; set; }
        /// <summary>
        /// 门店id
        /// </summary>
        public long branchId { get; set; }
        /// <summary>
        /// 门店
        /// </summary>
        public string branchName { get; set; }
        /// <summary>
        /// 门店号
        /// </summary>
        public string branchNo { get; set; }
        /// <summary>
        /// 卡面号
        /// </summary>
        public string cardFaceNo { get; set; }
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string cardNo { get; set; }
        /// <summary>
        /// 创建人
        /// </summary>
        public string createdBy { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public string createdTime { get; set; }
        /// <summary>
        /// 删除
        /// </summary>
        public int deleted { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        public string description { get; set; }
        public long id { get; set; }
        /// <summary>
        /// 操作人所属门店id
        /// </summary>
        public long issuedBranch { get; set; }
        /// <summary>
        /// 订单日期
        /// </summary>
        public string issuedDate { get; set; }
        /// <summary>
        /// 会员级别id
        /// </summary>
        public long levelId { get; set; }
        /// <summary>
        /// 会员级别
        /// </summary>
        public string levelName { get; set; }
        /// <summary>
        /// 会员级别编号
        /// </summary>
        public string levelNo { get; set; }
        /// <summary>
        /// 主单号
        /// </summary>
        public string mainOrderNo { get; set; }
        /// <summary>
        /// 会员手机
        /// </summary>
        public string memberMobile { get; set; }
        /// <summary>
        /// 会员姓名
        /// </summary>
        public string memberName { get; set; }
        /// <summary>
        /// 加盟商id
        /// </summary>
        public long merchantId { get; set; }
        /// <summary>
        /// 操作人ID
        /// </summary>
        public string operateId { get; set; }
        /// <summary>
        /// 操作人姓名
        /// </summary>
        public string operateName { get; set; }
        /// <summary>
        /// 操作单号
        /// </summary>
        public string operateOrderNo { get; set; }
        /// <summary>
        /// 操作流水号
        /// </summary>
        public int operateSubType { get; set; }
        /// <summary>
        /// 操作时间
        /// </summary>
        public string operateTime { get; set; }
        /// <summary>
        /// 业务类型(1充值，2消费，3积分，4回退)
        /// </summary>
        public string operateType { get; set; }
        /// <summary>
        /// 订单来源
        /// </summary>
        public string orderCategory { get; set; }
        public string orderOrigin { get; set; }
        /// <summary>
        /// 退货内部订单id
        /// </summary>
        public string refundOrderId { get; set; }
        /// <summary>
        /// 退货消费订单号
        /// </summary>
        public string refundOrderNo { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }
        /// <summary>
        /// 规则ID
        /// </summary>
        public string ruleId { get; set; }
        /// <summary>
        /// 规则快照ID
        /// </summary>
        public string ruleSnapId { get; set; }
        /// <summary>
        /// 积分
        /// </summary>
        public decimal scored { get; set; }
        /// <summary>
        /// 订单数量
        /// </summary>
        public decimal quantity { get; set; }
        /// <summary>
        /// 状态 -1挂失 0正常 1冻结 2退卡 3删除
        /// </summary>
        public string status { get; set; }
        /// <summary>
        /// 更新人
        /// </summary>
        public string updatedBy { get; set; }
        /// <summary>
        /// 更新时间
        /// </summary>
        public string updatedTime { get; set; }
    }
}
