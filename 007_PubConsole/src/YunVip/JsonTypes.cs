using System.Collections.Generic;
using System.Runtime.Serialization.Json;



namespace PubConsole.YunVip
{
    #region 报表接口传参格式


    /// <summary>
    /// 打印合计行统计字段相关的字段和值
    /// </summary>
    public class RptParmsBase
    {
        /// <summary>
        /// 打印的合计行统计字段
        /// </summary>
        public Dictionary<string, object> TotalFields { get; set; }
    }

    /// <summary>
    /// 报表具体数据的泛型结构
    /// </summary>
    public class RptParms<T> : RptParmsBase
    {
        /// <summary>
        /// The type argument carries the parameters of one report. The total-row field map lives in
        /// the base class, so every report shares the same way of passing which columns to total.
        /// </summary>
        public T Parms { get; set; }
    }

    /// <summary>
    /// 会员接口结构
    /// </summary>
    public class ReVipItfcResult<T> : ReVipDTOBase
    {
        /// <summary>
        /// The JSON key is the property name as written, lower case included, because
        /// System.Runtime.Serialization.Json maps an unattributed public property by its own name.
        /// Renaming it makes the payload stop binding.
        /// </summary>
        public T data { get; set; }
    }

    #endregion

    #region 登录接口模式

    /// <summary>
    /// 登录参数基本结构
    /// </summary>
    public class VipLoginInfoDTO
    {
        /// <summary>
        /// merchantId is long to hold the full id. Narrowing it to int would overflow larger ids.
        /// </summary>
        public long merchantId { get; set; }
        /// <summary>
        /// This is the login user name, sent as given.
        /// </summary>
        public string userName { get; set; }
        /// <summary>
        /// This is the branch number as a string, so leading zeros are kept.
        /// </summary>
        public string branchNo { get; set; }

        /// <summary>
        /// 没有传值是，以 merchantId 为准
        /// </summary>
        public string appSoftwareNo { get; set; }       //应用软件ID，没有传值时，以商家ID为准，ID 12位

        /// <summary>
        /// This is one comma-separated string, not a list. Two branches go as "A01,A02" with no
        /// brackets, and an empty string means no branch is listed.
        /// </summary>
        public string dataBranchNoArr { get; set; }   //数据权限分店编号集合，用逗号分隔 　
        /// <summary>
        /// An int flag that selects the data-permission mode.
        /// </summary>
        public int dataPermissionFlag { get; set; } //数據權鞞旌？0 - 無，１ - 全部，２ -分店設定。 Int　
        /// <summary>
        /// Any value other than the two listed is sent as is, with no check here.
        /// </summary>
        public int platformId { get; set; }  //平台编号编号：1 web端; 2 移动端
    }

    /// <summary>
    /// 用户登录 DTO　相应结果
    /// </summary>
    public class ReVipLoginInfoDTO : ReVipInfoDTO
    {
        /// <summary>
        /// The login payload sits under dataInfo, next to whatever the ReVipInfoDTO base carries.
        /// </summary>
        public ReLoginDataInfoDTO dataInfo { get; set; }
    }

    /// <summary>
    /// 用户登录 DTO data
    /// </summary>
    public class ReLoginDataInfoDTO
    {
        /// <summary>
        /// The menu is a tree. Each node can hold further nodes in children, so a full walk has to
        /// recurse instead of reading one level.
        /// </summary>
        public List<resourcesDTO> resources { get; set; }
        /// <summary>
        /// This is the token string returned by login. It is kept as received and never parsed
        /// here.
        /// </summary>
        public string jwtToken { get; set; }
    }


    /// <summary>
    /// resources 菜单结构
    /// </summary>
    public class resourcesDTO
    {
        /// <summary>
        /// The id is a string, so it is compared as text, never as a number.
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// This holds a url string, whatever its trailing comment says.
        /// </summary>
        public string menuUrl { get; set; }//菜单名称
        /// <summary>
        /// This is the display name of the menu node.
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// parentId is a string and is compared to other nodes' id as text.
        /// </summary>
        public string parentId { get; set; }
        /// <summary>
        /// 子菜单
        /// </summary>
        public List<resourcesDTO> children { get; set; }
    }


    /// <summary>
    /// 本地模块菜单数据结构
    /// </summary>
    public class ModuMenuDTO
    {
        /// <summary>
        /// The local id is a string, so ids with letters or leading zeros survive unchanged.
        /// </summary>
        public string menu_id { get; set; }
        /// <summary>
        /// This is the text shown for the menu.
        /// </summary>
        public string menu_name { get; set; }
        /// <summary>
        /// This is a code string kept as given.
        /// </summary>
        public string menu_code { get; set; }
        /// <summary>
        /// Each entry has the same shape as its parent, so the local menu nests to any depth.
        /// </summary>
        public List<ModuMenuDTO> sub_menus { get; set; }

        /// <summary>
        /// Only code that builds this with new gets an empty list here. DataContractJsonSerializer
        /// creates objects without running constructors, so a deserialized menu can still carry
        /// null in sub_menus.
        /// </summary>
        public ModuMenuDTO()
        {
            // This lets locally built menus call sub_menus.Add straight away, without a null check
            // first.
            this.sub_menus = new List<ModuMenuDTO>();
        }
    }

    #endregion

    #region 会员级别获取


    /// <summary>
    /// A level query answers with a list under dataInfo. MemberLevelView below reuses the same
    /// element type for a single level.
    /// </summary>
    public class ReMemberLevel : ReVipInfoDTO
    {
        public List<ReMemberVipType> dataInfo { get; set; }
    }

    public class MemberLevelView : ReVipInfoDTO
    {
        /// <summary>
        /// This holds a single level, not a list, so the JSON must hold an object here and not an
        /// array.
        /// </summary>
        public ReMemberVipType dataInfo { get; set; }
    }

    /// <summary>
    /// 会员级别/加盟类型 返回数据结构
    /// </summary>
    public class ReMemberVipType
    {
        /// <summary>
        /// 可申请加盟标记 0-非，1-可申请
        /// </summary>
        public int applyFlag { get; set; }
        /// <summary>
        /// 申请加盟门店
        /// </summary>
        public string[] branchNos { get; set; }
        /// <summary>
        /// 是否默认注册会员级别 0-否，1-默认
        /// </summary>
        public int defaultFlag { get; set; }
        /// <summary>
        /// 会员级别描述
        /// </summary>
        public string description { get; set; }
        /// <summary>
        /// 开卡后有效天数
        /// </summary>
        public int effectiveDays { get; set; }
        /// <summary>
        /// 有效期结束时间
        /// </summary>
        public string effectiveEndDate { get; set; }
        /// <summary>
        /// 有效日期
        /// </summary>
        public string effectiveStartDate { get; set; }
        /// <summary>
        /// 有效方式 0-永久有效，1-指定日期，2-开卡后恒定天数
        /// </summary>
        public int effectiveWay { get; set; }
        /// <summary>
        /// 领取优惠金额 0-不可领取，非0-大于0才可领取对应的金额
        /// </summary>
        public int financeAbility { get; set; }
        /// <summary>
        /// 赠送百分比(存储现金倍率)
        /// </summary>
        public int financeItemAbility { get; set; }
        /// <summary>
        /// 会员级别ID int64
        /// </summary>
        public long id { get; set; }
        /// <summary>
        /// 级别名称
        /// </summary>
        public string levelName { get; set; }
        /// <summary>
        /// levelNo is a string even when it holds digits, so leading zeros survive the round trip.
        /// </summary>
        public string levelNo { get; set; }
        /// <summary>
        /// 级别消费额
        /// </summary>
        public int levelQuota { get; set; }
        /// <summary>
        /// This is sent and received as a whole number.
        /// </summary>
        public int limitQuantity { get; set; }
        // <summary>
        /// 商家ID int64
        /// </summary>
        public long merchantId { get; set; }
        /// <summary>
        /// 优惠折扣
        /// </summary>
        public int preferentialDiscount { get; set; }
        /// <summary>
        /// 优惠指定项目
        /// </summary>
        public string preferentialItem { get; set; }
        /// <summary>
        /// 优惠范围 1-全部 2-指定项目 3-指定分类 4-指定规则 5-不优惠 6-指定规则除外
        /// </summary>
        public int preferentialRange { get; set; }
        /// <summary>
        /// 优惠方式 0-折扣方式 1-优惠金额
        /// </summary>
        public int preferentialWay { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }
        /// <summary>
        /// 积分支付能力
        /// </summary>
        public int scoredAbility { get; set; }
        /// <summary>
        /// 积分抵扣规则列表
        /// </summary>
        public List<VipTypeAccRule> scoredDeductionRuleList { get; set; }
        /// <summary>
        /// 赠送积分
        /// </summary>
        public int scoredPay { get; set; }
        /// <summary>
        /// 状态 0 - 禁用 1 – 启用
        /// </summary>
        public int status { get; set; }
        /// <summary>
        /// 更新人
        /// </summary>
        public string updatedBy { get; set; }
        /// <summary>
        /// 更新时间
        /// </summary>
        public string updatedTime { get; set; }
    }
    #endregion

    #region 会员 会员级别（加盟类型）数据相应结构
    /// <summary>
    /// 会员加盟类型可用优惠规则相应
    /// </summary>
    public class ReVipTypeRuleList : ReVipInfoDTO
    {
        /// <summary>
        /// These are the usable points-deduction rules for one level. The element type is the same
        /// one ReMemberVipType embeds in scoredDeductionRuleList.
        /// </summary>
        public List<VipTypeAccRule> dataInfo { get; set; }
    }

    /// <summary>
    /// 会员积分转换规则
    /// </summary>
    public class VipTypeAccRule
    {
        /// <summary>
        /// 抵扣积分
        /// </summary>
        public int deductionScore { get; set; }
        /// <summary>
        /// 抵扣金额
        /// </summary>
        public int deductionValue { get; set; }
    }

    /// <summary>
    /// 会员对应会员卡相关的数据接口
    /// </summary>
    public class ParamMemberVipType
    {
        /// <summary>
        /// 可申请加盟标记 0-非，1-可申请
        /// </summary>
        public int applyFlag { get; set; }
        /// <summary>
        /// 申请加盟门店
        /// </summary>
        public string[] branchNos { get; set; }
        /// <summary>
        /// 是否默认注册会员级别 0-否，1-默认
        /// </summary>
        public int defaultFlag { get; set; }
        /// <summary>
        /// 会员级别描述
        /// </summary>
        public string description { get; set; }
        /// <summary>
        /// 开卡后有效天数
        /// </summary>
        public int effectiveDays { get; set; }
        /// <summary>
        /// 有效期结束时间
        /// </summary>
        public string effectiveEndDate { get; set; }
        /// <summary>
        /// 有效日期
        /// </summary>
        public string effectiveStartDate { get; set; }
        /// <summary>
        /// 有效方式 0-永久有效，1-指定日期，2-开卡后恒定天数
        /// </summary>
        public int effectiveWay { get; set; }
        /// <summary>
        /// 领取优惠金额 0-不可领取，非0-大于0才可领取对应的金额
        /// </summary>
        public int financeAbility { get; set; }
        /// <summary>
        /// 赠送百分比(存储现金倍率)
        /// </summary>
        public int financeItemAbility { get; set; }
        /// <summary>
        /// 会员级别ID int64
        /// </summary>
        public long id { get; set; }
        /// <summary>
        /// 级别名称
        /// </summary>
        public string levelName { get; set; }
        /// <summary>
        /// This mirrors levelNo in ReMemberVipType. Keep the two in step, since the same level data
        /// is read in one shape and written in this one.
        /// </summary>
        public string levelNo { get; set; }
        /// <summary>
        /// 级别消费额
        /// </summary>
        public int levelQuota { get; set; }
        /// <summary>
        /// This mirrors limitQuantity in ReMemberVipType.
        /// </summary>
        public int limitQuantity { get; set; }
        // <summary>
        /// 商家ID int64
        /// </summary>
        public long merchantId { get; set; }
        /// <summary>
        /// 操作人
        /// </summary>
        public string @operator { get; set; }
        /// <summary>
        /// 优惠折扣
        /// </summary>
        public int preferentialDiscount { get; set; }
        /// <summary>
        /// 优惠指定项目
        /// </summary>
        public string preferentialItem { get; set; }
        /// <summary>
        /// 优惠范围 1-全部 2-指定项目 3-指定分类 4-指定规则 5-不优惠 6-指定规则除外
        /// </summary>
        public int preferentialRange { get; set; }
        /// <summary>
        /// 优惠方式 0-折扣方式 1-优惠金额
        /// </summary>
        public int preferentialWay { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }
        /// <summary>
        /// 积分支付能力
        /// </summary>
        public int scoredAbility { get; set; }
        /// <summary>
        /// 积分抵扣规则列表
        /// </summary>
        public List<VipTypeAccRule> scoredDeductionRuleList { get; set; }
        /// <summary>
        /// 赠送积分
        /// </summary>
        public int scoredPay { get; set; }
        /// <summary>
        /// 状态 0 - 禁用 1 – 启用
        /// </summary>
        public int status { get; set; }


    }
    #endregion



    #region 会员卡接口相关参数



    /// <summary>
    ///  /会员卡参数 相关的基础数据结构；
    /// </summary>
    public class VipInfoParam
    {
        /// <summary>
        /// merchantId is sent once for the whole batch, and every entry in paramObjList is sent
        /// under it.
        /// </summary>
        public long merchantId { get; set; }
        /// <summary>
        /// Several cards can be created or changed in one call. Results come back per card, keyed
        /// by cardNo, in ReVipInfoListDTO.
        /// </summary>
        public List<VipInfoObject> paramObjList { get; set; }
    }
    /// <summary>
    /// 会员卡参数 具体操作的数据结构
    /// </summary>
    public class VipInfoObject
    {
        /// <summary>
        /// 乐豆余额
        /// </summary>
        public long accountBalance { get; set; }
        /// <summary>
        /// 积分
        /// </summary>
        public decimal accountScore { get; set; }
        /// <summary>
        /// 可编辑，1－新建时仅允许录入各站点上传的会员基础信息，2－商家允许编辑全部会员信息;
        /// </summary>
        public int allowEdit { get; set; }
        /// <summary>
        /// 绑定的小程序账号
        /// </summary>
        public AppAccountInfo appAccount { get; set; }
        /// <summary>
        /// 是否开通购物卡; 0 - 否; 1 - 是
        /// </summary>
        public int bindRealCard { get; set; }
        /// <summary>
        /// 生日标记 0- 阳历 , 1 -阴历 , 2 - 阳历闰月 
        /// </summary>
        public int birthFlag { get; set; }
        /// <summary>
        /// 办卡门店ID
        /// </summary>
        public long branchId { get; set; }
        /// <summary>
        /// 办卡门店名
        /// </summary>
        public string branchName { get; set; }
        /// <summary>
        /// 办卡门店编号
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
        /// 证件号
        /// </summary>
        public string certNo { get; set; }
        /// <summary>
        /// 证件类别
        /// </summary>
        public int certType { get; set; }
        /// <summary>
        /// 卡有效期
        /// </summary>
        public string endDate { get; set; }
        /// <summary>
        /// 腾讯人脸ID
        /// </summary>
        public string faceId { get; set; }
        /// <summary>
        /// 人脸平台
        /// </summary>
        public string facePlatform { get; set; }
        /// <summary>
        /// 会员卡ID
        /// </summary>
        public long id { get; set; }
        /// <summary>
        /// 会员级别ID
        /// </summary>
        public long levelId { get; set; }
        /// <summary>
        /// 级别名
        /// </summary>
        public string levelName { get; set; }
        /// <summary>
        /// 级别编码
        /// </summary>
        public string levelNo { get; set; }
        /// <summary>
        /// 级别消费额
        /// </summary>
        public int limitQuantity { get; set; }
        /// <summary>
        /// 会员账号
        /// </summary>
        public string memberAccount { get; set; }
        /// <summary>
        /// 出生日期
        /// </summary>
        public string memberBirthday { get; set; }
        /// <summary>
        /// 办卡费用
        /// </summary>
        public int memberFee { get; set; }
        /// <summary>
        /// 会员id
        /// </summary>
        public long memberId { get; set; }
        /// <summary>
        /// 会员手机号
        /// </summary>
        public string memberMobile { get; set; }
        /// <summary>
        /// 会员姓名
        /// </summary>
        public string memberName { get; set; }
        /// <summary>
        /// 性别 0 - 保密 ; 1 - 男 ; 2 -女
        /// </summary>
        public int memberSex { get; set; }
        /// <summary>
        /// 会员来源 ; 10 - 用户新增 ; 11 - 巡音新增
        /// </summary>
        public int memberSource { get; set; }
        /// <summary>
        /// 商家ID
        /// </summary>
        public long merchantId { get; set; }
        /// <summary>
        /// 操作日期
        /// </summary>
        public string operateDate { get; set; }
        /// <summary>
        /// 操作员所在门店编号
        /// </summary>
        public string operateId { get; set; }
        /// <summary>
        /// 操作员named
        /// </summary>
        public string @operator { get; set; }
        /// <summary>
        /// 介绍人ID
        /// </summary>
        public long parentCardId { get; set; }
        /// <summary>
        /// 介绍人卡号
        /// </summary>
        public string parentCardNo { get; set; }
        /// <summary>
        /// 会员账户密码
        /// </summary>
        public string password { get; set; }
        /// <summary>
        /// 实际储值总额（本金+赠送金额）
        /// </summary>
        public long realAmount { get; set; }
        /// <summary>
        /// 会员推荐人id（没有为0）
        /// </summary>
        public string recommendId { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }
        /// <summary>
        /// 用户加密盐
        /// </summary>
        public string salt { get; set; }
        /// <summary>
        /// 开卡时间
        /// </summary>
        public string startDate { get; set; }
        /// <summary>
        /// 状态 0 - 禁用 ; 1 - 启用 ; 9 - 账户失效 ; -1 - 非正式会员
        /// </summary>
        public int status { get; set; }
        /// <summary>
        /// 办公电话
        /// </summary>
        public string telephone { get; set; }
        /// <summary>
        /// 会员公司
        /// </summary>
        public string company { get; set; }
    }

    /// <summary>
    /// 小程序账户信息
    /// </summary>
    public class AppAccountInfo
    {
        /// <summary>
        /// 小程序账户  是 由第14位后面留作10个数来★☆
        /// </summary>
        public string appAccount { get; set; }
        /// <summary>
        /// 小程序Code 码
        /// </summary>
        public string appCode { get; set; }
        /// <summary>
        /// 小程序账户名称
        /// </summary>
        public string appName { get; set; }
        /// <summary>
        /// 人脸数量，0-未录入，大于0 表示已录入人脸数量
        /// </summary>
        public int faceFlag { get; set; }
        /// <summary>
        /// 商家ID  12
        /// </summary>
        public long merchantId { get; set; }
        /// <summary>
        /// 昵称
        /// </summary>
        public string nickName { get; set; }
        /// <summary>
        /// 头像
        /// </summary>
        public string portrait { get; set; }
    }
    /// <summary>
    /// 会员卡新增相应数据结构
    /// </summary>
    public class ReVipInfoListDTO : ReVipInfoDTO
    {
        /// <summary>
        /// There is one entry per card in the request. It lets a caller find which cards failed and
        /// why, instead of getting a single outcome for the batch.
        /// </summary>
        public List<ReVipInfoList> dataInfo { set; get; }
    }
    public class ReVipInfoList
    {
        /// <summary>
        /// This is the key that matches a result back to the card sent in the request batch.
        /// </summary>
        public string cardNo { get; set; }
        /// <summary>
        /// 验证不通过的原因
        /// </summary>
        public string wrongMsg { get; set; }
    }
    /// <summary>
    /// 会员卡验证
    /// </summary>
    public class ReVipCheckDTO : ReVipInfoDTO
    {
        /// <summary>
        /// A card check returns a list, so several matching cards can come back for one query.
        /// </summary>
        public List<VipInfoCheck> dataInfo { get; set; }
    }
    /// <summary>
    /// 会员卡验证返回data
    /// </summary>
    public class VipInfoCheck
    {
        /// <summary>
        /// 是否开通购物卡; 0 - 否; 1 - 是
        /// </summary>
        public int bindRealCard { get; set; }
        /// <summary>
        /// 生日标记 0- 阳历 , 1- 阴历 , 2 - 阳历闰月
        /// </summary>
        public int birthFlag { get; set; }
        /// <summary>
        /// 出生地
        /// </summary>
        public string birthPlace { get; set; }
        /// <summary>
        /// 血型
        /// </summary>
        public string bloodType { get; set; }
        /// <summary>
        /// 办卡门店ID
        /// </summary>
        public long branchId { get; set; }
        /// <summary>
        /// 办卡门店名
        /// </summary>
        public string branchName { get; set; }
        /// <summary>
        /// 办卡门店编号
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
        /// 证件号
        /// </summary>
        public string certNo { get; set; }
        /// <summary>
        /// 证件类别
        /// </summary>
        public int certType { get; set; }
        /// <summary>
        /// 公司类型 0 -事业单位; 1 – 多层次传销; 2 - 私营企业; 3 - 内资; 4 - 国营; 5 - 外资; 6 - 外资（中外合资）; 7 -外资（外商独资）; 8 - 单层次传销; 9 – 其他
        /// </summary>
        public string company { get; set; }
        /// <summary>
        /// 公司电话
        /// </summary>
        public string companyTel { get; set; }
        /// <summary>
        /// The audit fields are kept as raw strings. No date format is parsed or checked here, and
        /// text in any form deserializes without error.
        /// </summary>
        public string createdBy { get; set; }
        /// <summary>
        /// This is a time as text. Compare or sort it only after parsing, never as a string.
        /// </summary>
        public string createdTime { get; set; }
        /// <summary>
        /// 学历 0 - 初中; 1 - 高中/中专/技校; 2 - 大专 / 高职; 3 - 本科; 4 - 硕士; 5 - 博士; 6 - 博士后
        /// </summary>
        public string degree { get; set; }
        /// <summary>
        /// 是否删除  0 - 未删除; 1 - 已删除
        /// </summary>
        public int deleted { get; set; }
        /// <summary>
        /// 职务 0 - 行政管理人员 ; 1 - 企业管理   ; 2 - 教授 ; 3 – 法官 ; 4 - 律师 ; 5 - 医务人员 ; 6 - 艺术文艺工作者 ; 7 - 记者编辑    ; 8 - 公务员   ; 9 - 其他            ;10 - 部门经理 ; 11 - 副经理 ; 12 - 经理 ; 13 - 副总 ; 14 - 总监 ; 15 - 总经理 ; 16 - 董事 ; 17 - 董事长 ; 18 - 销售 ; 19 - 工程师 ; 20 - 科研 ; 21 - 客户服务 ; 22 - 财会/审计 ; 23 - 人事/行政/管理 ; 24 - 贸易/物流/采购 ; 25 - 电子/电气/自动化 ; 26 - 机/电/仪器仪表 ; 27 - 销售/市场/公关/媒介 ; 28 - 房地产/工程建筑 ; 29 - 化工/能源/环保 ; 30 - 生产/运营 ; 31 - 投资/融资 ; 32 - 法律 ; 33 - 质控/安全卫生 ; 34 - 技术工人 ; 35 - 银行 ; 36 - 保险 ; 37 - 在校学生 ; 38 - 计算机硬件 ; 39 - 计算机网络 ; 40 - 计算机软件 ; 41 - 电信技术 ; 42 - 百货/批发/零售 ; 43 - 印刷 ; 44 - 公务员/国企/事业单位/政府机关 ; 45 - 国家项目部主任 ; 46 - 国家项目部副主任 ; 47 - 国家项目部总工程师 ; 48 - 国家项目部副总工程师 ; 49 - 项目副总工程师 ; 50 - 项目经理 ; 51 - 载人登月系统总设计师 ; 52 - 载人登月系统副总设计师 ; 53 - 其他单位负责人 ; 55 - 机关/事业单位技术人员 ; 56 - 机关/事业单位医护人员 ; 57 - 机关/事业单位会计/审计人员 ; 58 - 机关/事业单位农业技术人员 ; 59 - 机关/事业单位金融业务人员 ; 60 - 机关/事业单位工程/水利业务人员 ; 61 - 机关/事业单位行政业务人员 ; 62 - 机关/事业单位法律/社会/宗教 ; 63 - 机关/事业单位教学人员 ; 64 - 机关/事业单位外语/汉语言业务人员 ; 65 - 机关/事业单位人事/师资人员 ; 66 - 居委会/村委会主任 ; 67 - 社会/宗教团体主要负责人
        /// </summary>
        public string duty { get; set; }
        /// <summary>
        /// 客户邮箱号码
        /// </summary>
        public string email { get; set; }
        /// <summary>
        /// 卡有效期
        /// </summary>
        public string endDate { get; set; }
        /// <summary>
        /// 人像平台 lanzhou – 兰州人脸平台
        /// </summary>
        public string facePlatform { get; set; }
        /// <summary>
        /// 身高
        /// </summary>
        public decimal height { get; set; }
        /// <summary>
        /// 爱好
        /// </summary>
        public string hobby { get; set; }
        /// <summary>
        /// 会员卡ID
        /// </summary>
        public long id { get; set; }
        /// <summary>
        /// 证件签发日期
        /// </summary>
        public string issuedDate { get; set; }
        /// <summary>
        /// 会员级别ID
        /// </summary>
        public long levelId { get; set; }
        /// <summary>
        /// 级别名
        /// </summary>
        public string levelName { get; set; }
        /// <summary>
        /// 级别编码
        /// </summary>
        public string levelNo { get; set; }
        /// <summary>
        /// 车牌号码
        /// </summary>
        public string licensePlate { get; set; }
        /// <summary>
        /// 级别消费额
        /// </summary>
        public int limitQuantity { get; set; }
        /// <summary>
        /// 居住地
        /// </summary>
        public string livePlace { get; set; }
        /// <summary>
        /// 婚姻状况 0 - 未婚 1 - 已婚
        /// </summary>
        public int marriage { get; set; }
        /// <summary>
        /// 会员账号
        /// </summary>
        public string memberAccount { get; set; }
        /// <summary>
        /// 出生日期
        /// </summary>
        public string memberBirthday { get; set; }
        /// <summary>
        /// 办卡费用
        /// </summary>
        public int memberFee { get; set; }
        /// <summary>
        /// 会员id
        /// </summary>
        public long memberId { get; set; }
        /// <summary>
        /// 会员手机号
        /// </summary>
        public string memberMobile { get; set; }
        /// <summary>
        /// 会员姓名
        /// </summary>
        public string memberName { get; set; }
        /// <summary>
        /// 会员照片地址；
        /// </summary>
        public string memberPortrait { get; set; }
        /// <summary>
        /// 性别 0 - 保密 1 - 男 2 -女
        /// </summary>
        public int memberSex { get; set; }
        /// <summary>
        /// 会员来源 10 - 用户新增 11 - 巡音新增
        /// </summary>
        public int memberSource { get; set; }
        /// <summary>
        /// 状态 0 - 禁用 1 - 启用  9 - 账户失效 -1 - 非正式会员 -9 - 账户不存在
        /// </summary>
        public int memberStatus { get; set; }
        /// <summary>
        /// 商家ID
        /// </summary>
        public long merchantId { get; set; }
        /// <summary>
        /// 默认名族汉族
        /// </summary>
        public string nation { get; set; }
        /// <summary>
        /// 办卡时间
        /// </summary>
        public string operateDate { get; set; }
        /// <summary>
        /// 办卡门店编号
        /// </summary>
        public string operateId { get; set; }
        /// <summary>
        /// 介绍人ID
        /// </summary>
        public string parentCardId { get; set; }
        /// <summary>
        /// 介绍人卡号
        /// </summary>
        public string parentCardNo { get; set; }
        /// <summary>
        /// 职业
        /// </summary>
        public int profession { get; set; }
        /// <summary>
        /// 介绍卡面号
        /// </summary>
        public string recommendId { get; set; }
        /// <summary>
        /// 籍贯
        /// </summary>
        public string registerPlace { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }
        /// <summary>
        /// 收布级别 0 - 无月收入 1 - 1000元以下 2 - 1001~3000元 3 - 3001~5000元4 - 5001~7000元 5 - 7001~10000元 6 - 10001~20000元 7 - 20001~50000元 8 - 5万元以上
        /// </summary>
        public string salaryLevel { get; set; }
        /// <summary>
        /// 开卡时间
        /// </summary>
        public string startDate { get; set; }
        /// <summary>
        /// 状态 0 - 禁用 1 – 启用
        /// </summary>
        public int status { get; set; }
        /// <summary>
        /// 办公电话
        /// </summary>
        public string telephone { get; set; }
        /// <summary>
        /// 腾讯QQ号码
        /// </summary>
        public string tencentNo { get; set; }
        /// <summary>
        /// This is the same raw-string audit pair as createdBy and createdTime.
        /// </summary>
        public string updatedBy { get; set; }
        /// <summary>
        /// This is a time kept as text, in the same way as createdTime.
        /// </summary>
        public string updatedTime { get; set; }
        /// <summary>
        /// 微信号码
        /// </summary>
        public string wechatNo { get; set; }
        /// <summary>
        /// 体重
        /// </summary>
        public decimal weight { get; set; }
    }

    /// <summary>
    /// A card change answers with one card under dataInfo, not a list.
    /// </summary>
    public class VipInfoModDTO : ReVipInfoDTO
    {
        /// <summary>
        /// This is a single object, so the JSON must hold an object here and not an array.
        /// </summary>
        public VipInfoMod dataInfo { get; set; }
    }
    public class VipInfoMod
    {
        /// <summary>
        /// 是否开通购物卡; 0 - 否; 1 - 是
        /// </summary>
        public int bindRealCard { get; set; }
        /// <summary>
        ///  办卡门店ID; 必须为同一商家下门店
        /// </summary>
        public long branchId { get; set; }
        /// <summary>
        /// 办卡门店名
        /// </summary>
        public string branchName { get; set; }
        /// <summary>
        /// 办卡门店编号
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
        /// 卡有效期
        /// </summary>
        public string endDate { get; set; }
        /// <summary>
        /// 会员卡ID
        /// </summary>
        public long id { get; set; }
        /// <summary>
        /// 会员级别ID
        /// </summary>
        public long levelId { get; set; }
        /// <summary>
        /// 级别名
        /// </summary>
        public string levelName { get; set; }
        /// <summary>
        /// 级别编码
        /// </summary>
        public string levelNo { get; set; }
        /// <summary>
        /// 级别消费额
        /// </summary>
        public int limitQuantity { get; set; }
        /// <summary>
        /// 会员账号
        /// </summary>
        public string memberAccount { get; set; }
        /// <summary>
        /// 办卡费用
        /// </summary>
        public int memberFee { get; set; }
        /// <summary>
        /// 会员id
        /// </summary>
        public string memberId { get; set; }
        /// <summary>
        /// This nested member record is bound as its own object under memberInfo.
        /// </summary>
        public VipMemberInfo memberInfo { get; set; }
        /// <summary>
        /// 会员手机号
        /// </summary>
        public string memberMobile { get; set; }
        /// <summary>
        /// 会员来源 ; 10 - 用户新增 ; 11 - 巡音新增
        /// </summary>
        public int memberSource { get; set; }
        /// <summary>
        /// 商家ID
        /// </summary>
        public long merchantId { get; set; }
        /// <summary>
        /// 操作日期
        /// </summary>
        public string operateDate { get; set; }
        /// <summary>
        /// 操作员所在门店编号
        /// </summary>
        public string operateId { get; set; }
        /// <summary>
        /// 介绍人ID
        /// </summary>
        public long parentCardId { get; set; }
        /// <summary>
        /// 介绍人卡号
        /// </summary>
        public string parentCardNo { get; set; }
        /// <summary>
        /// 会员推荐人id（没有为0）
        /// </summary>
        public string recommendId { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }
        /// <summary>
        /// 开卡时间
        /// </summary>
        public string startDate { get; set; }
        /// <summary>
        /// 状态 0 - 禁用 ; 1 - 启用 ; 9 - 账户失效 ; -1 - 非正式会员
        /// </summary>
        public int status { get; set; }
        /// <summary>
        /// The update audit fields are raw strings, in the same way as in VipInfoCheck.
        /// </summary>
        public string updatedBy { get; set; }
        /// <summary>
        /// This is a time as text and is not parsed here.
        /// </summary>
        public string updatedTime { get; set; }
        /// <summary>
        /// 会员公司
        /// </summary>
        public string company { get; set; }
    }
    #endregion



    #region 会员耗材账户相关
    /// <summary>
    /// 会员储值余额账户
    /// </summary>
    public class SavVipFinanceAccountDTO : ReVipInfoDTO
    {
        /// <summary>
        /// A stored-value query answers with one account object under dataInfo.
        /// </summary>
        public FinanceAccount dataInfo { get; set; }
    }

    /// <summary>
    /// The balances are whole numbers held in long, so an amount never picks up a fractional part
    /// here. The sums stay in the service's integer unit.
    /// </summary>
    public class FinanceAccount
    {
        /// <summary>
        /// 充值部分对应储值卡帐户的类型 0 - 不分类储值; 1 - 储值现金账户; 2 - 赠送现金账户; 3 - 储值物品账户; 4 -赠送物品账户; 6 - 储值时长账户 ; 7 - 赠送时长账户; 9 - 积分账户
        /// </summary>
        public int accountCategory { get; set; }
        /// <summary>
        /// 总余额
        /// </summary>
        public long balance { get; set; }
        /// <summary>
        /// 分店ID
        /// </summary>
        public long branchId { get; set; }
        /// <summary>
        /// 分店名称
        /// </summary>
        public string branchName { get; set; }
        /// <summary>
        /// 分店编号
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
        /// 对应充值规则ID，储值卡 com_savcardrule，点菜规则 com_attirecoderule，购物卡 com_giftcardrule，乐币
        /// （会员）com_vipfinence
        /// </summary>
        public long categoryId { get; set; }
        /// <summary>
        /// 消费金额
        /// </summary>
        public long consumeAmount { get; set; }
        /// <summary>
        /// 消费数量
        /// </summary>
        public int consumeQuantity { get; set; }
        /// <summary>
        /// 创建人
        /// </summary>
        public string createdBy { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public string createdTime { get; set; }
        /// <summary>
        /// 是否删除 0 - 正常; 1 - 已删除
        /// </summary>
        public int deleted { get; set; }
        /// <summary>
        /// 账户ID
        /// </summary>
        public long id { get; set; }
        /// <summary>
        /// 会员账号
        /// </summary>
        public string memberAccount { get; set; }
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string memberCardNo { get; set; }
        /// <summary>
        /// 会员ID
        /// </summary>
        public string memberId { get; set; }
        /// <summary>
        /// 会员手机
        /// </summary>
        public string memberMobile { get; set; }
        /// <summary>
        /// 商户ID
        /// </summary>
        public long merchantId { get; set; }
        /// <summary>
        /// 储值零钱账户金额
        /// </summary>
        public long pettyAmount { get; set; }
        /// <summary>
        /// 储值零钱账户余额
        /// </summary>
        public long pettyBalance { get; set; }
        /// <summary>
        /// 赠送金额账户金额
        /// </summary>
        public long rebateAmount { get; set; }
        /// <summary>
        /// 赠送金额金额余额
        /// </summary>
        public long rebateBalance { get; set; }
        /// <summary>
        /// 赠送有效期时间
        /// </summary>
        public string rebateEndDate { get; set; }
        /// <summary>
        /// 总充值金额
        /// </summary>
        public long rechargeAmount { get; set; }
        /// <summary>
        /// 总上值余额
        /// </summary>
        public long rechargeBalance { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }
        /// <summary>
        /// 更新人
        /// </summary>
        public string updatedBy { get; set; }
        /// <summary>
        /// 更新时间
        /// </summary>
        public string updatedTime { get; set; }
    }

    /// <summary>
    /// 会员积分账户
    /// </summary>
    public class AccVipAccountDTO : ReVipInfoDTO
    {
        /// <summary>
        /// A points query answers with one account object under dataInfo.
        /// </summary>
        public AccVipAccount dataInfo { get; set; }
    }
    /// <summary>
    /// The points fields are decimal, unlike the long stored-value balances, so fractional points
    /// come through intact.
    /// </summary>
    public class AccVipAccount
    {
        /// <summary>
        /// 累计积分
        /// </summary>
        public decimal accruedScore { get; set; }
        /// <summary>
        /// 分店ID
        /// </summary>
        public long branchId { get; set; }
        /// <summary>
        /// 分店名称
        /// </summary>
        public string branchName { get; set; }
        /// <summary>
        /// 分店编号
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
        /// 消费次数
        /// </summary>
        public int consumeQuantity { get; set; }
        /// <summary>
        /// 创建人
        /// </summary>
        public string createdBy { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public string createdTime { get; set; }
        /// <summary>
        /// 是否删除 0 - 正常; 1 - 已删除
        /// </summary>
        public int deleted { get; set; }
        /// <summary>
        /// 已用积分
        /// </summary>
        public decimal haveUsedScore { get; set; }
        /// <summary>
        /// 账户ID
        /// </summary>
        public long id { get; set; }
        /// <summary>
        /// 会员账号
        /// </summary>
        public string memberAccount { get; set; }
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string memberCardNo { get; set; }
        /// <summary>
        /// 会员ID
        /// </summary>
        public string memberId { get; set; }
        /// <summary>
        /// 会员手机
        /// </summary>
        public string memberMobile { get; set; }
        /// <summary>
        /// 商户ID
        /// </summary>
        public long merchantId { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }
        /// <summary>
        /// 剩余积分
        /// </summary>
        public decimal surplusScore { get; set; }
        /// <summary>
        /// 更新人
        /// </summary>
        public string updatedBy { get; set; }
        /// <summary>
        /// 更新时间
        /// </summary>
        public string updatedTime { get; set; }
    }
    #endregion

    #region 产生会员数据接口 相关结构
    /// <summary>
    /// amount is in fen, so 12.50 yuan is sent as 1250. The long type keeps large totals from
    /// overflowing. mainOrderNo is required when operateType is 1, as the operateSubType notes say.
    /// </summary>
    public class FinanceOrderRefundParam
    {
        /// <summary>
        /// 业务发生金额，单位为分
        /// </summary>
        public long amount { get; set; }
        /// <summary>
        /// 商家店铺编号
        /// </summary>
        public string branchNo { get; set; }
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string cardNo { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        public string description { get; set; }
        /// <summary>
        /// 会员等级ID
        /// </summary>
        public long levelId { get; set; }
        /// <summary>
        /// 业务订单（开台单）号， operateType=1 必传
        /// </summary>
        public string mainOrderNo { get; set; }
        /// <summary>
        /// 商家ID，申请get商家ID后使用
        /// </summary>
        public long merchantId { get; set; }
        /// <summary>
        /// 业务订单（结账单）号
        /// </summary>
        public string operateOrderNo { get; set; }
        /// <summary>
        /// 执行类型：operateType=1, operateSubType为： 	0 现金支付 ;
        /// 1 微信支付 ;2 支付宝支付 ;3 微信赠送 ; 	4 支付宝赠送;5 物品赠送;
        /// 6 计时赠送;7 套餐赠送 ;9 积分抵扣;18 闪银支付; operateType=2,
        /// operateSubType为： 	0 会员充值 	1 积分获得 	4 积分退还 	6 人工增加
        /// 此处退还是业务（餐饮开台）取消时退还 operateType=1,
        /// operateSubType为： 	0 现金支付 	1 微信支付 	2 支付宝支付 	3 微信赠送	4
        /// 支付宝赠送
        /// </summary>
        public int operateSubType { get; set; }
        /// <summary>
        /// 执行类型：1 消费支付 ; 2 会员充值; 3 人工充值;4 人工增加（如赠送积分）
        /// </summary>
        public int operateType { get; set; }
        /// <summary>
        /// 退款人
        /// </summary>
        public string @operator { get; set; }
        /// <summary>
        /// 储值零钱金额，充值时传充值金额，扣款时传扣款部分
        /// </summary>
        public long pettyAmount { get; set; }
        /// <summary>
        /// 赠送金额，充值时传赠送金额，扣款时传扣款部分
        /// </summary>
        public long rebateAmount { get; set; }
        /// <summary>
        /// 充值金额，操作类型为充值时传充值金额，扣款时传扣款部分
        /// </summary>
        public long rechargeAmount { get; set; }
        /// <summary>
        /// 退款订单编号
        /// </summary>
        public string refundOrderNo { get; set; }

        /// <summary>
        /// 操作员名称
        /// </summary>
        public string operateBy { get; set; }
    }


    /// <summary>
    /// 会员耗材账户 取消结账 添加记录的数据结构
    /// </summary>
    public class ScoredCancelOrderAddRequest
    {
        /// <summary>
        /// This is an integer amount in long. Points for the same record go separately in scored as
        /// a decimal.
        /// </summary>
        public long amount { get; set; }
        /// <summary>
        /// 店铺编号
        /// </summary>
        public string branchNo { get; set; }
        /// <summary>
        /// 会员卡号（结账单需要）
        /// </summary>
        public string cardNo { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        public string description { get; set; }
        /// <summary>
        /// 业务订单（开台单）ID
        /// </summary>
        public string mainOrderNo { get; set; }
        /// <summary>
        /// 商家ID
        /// </summary>
        public long merchantId { get; set; }
        /// <summary>
        /// 操作授权人（操作员Id）
        /// </summary>
        public string operateBy { get; set; }
        /// <summary>
        /// 操作员名称
        /// </summary>
        public string operateName { get; set; }
        /// <summary>
        /// 业务订单（结账单）ID，必选
        /// </summary>
        public string operateOrderNo { get; set; }
        /// <summary>
        /// 执行类型：首次必传 operateType=1 必传
        /// 	0 现金支付 	1 微信支付 2 支付宝支付 3 微信赠送	4 支付宝赠送 5 物品赠送
        /// 6 计时赠送 7 套餐赠送 9 积分抵扣 18 闪银支付 10 银联卡(信用卡) 11 在线微信
        /// 12 闪银 13 咪哒 14 美团 15 哆啦宝诺 16 金到 17 微信小程序
        /// </summary>
        public int operateSubType { get; set; }
        /// <summary>
        /// 业务发生时间
        /// </summary>
        public string operateTime { get; set; }
        /// <summary>
        /// 订单来源 0:全部  默认为0
        /// </summary>
        public int orderOrigin { get; set; }
        /// <summary>
        /// 退款订单编号
        /// </summary>
        public string refundOrderNo { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }
        /// <summary>
        /// 积分
        /// </summary>
        public decimal scored { get; set; }
    }
    #endregion


    #region 加会员类型显示格式
    /// <summary>
    /// A member-type view answers with one VipTypeVO under dataInfo.
    /// </summary>
    public class ReVipTypeVO : ReVipInfoDTO {
        public VipTypeVO dataInfo { get; set; }
    }

    /// <summary>
    /// This is the display form of a member level. Several numeric fields that are int in
    /// ReMemberVipType are decimal here, so mapping between the two needs explicit conversion.
    /// </summary>
    public class VipTypeVO {
        /// <summary>
        /// 可申请加盟的门店编号
        /// </summary>
        public string[] applyBranchNoList { get; set; }
        /// <summary>
        /// 加盟类型 0 -不可用; 1 - 申请可用
        /// </summary>
        public int applyFlag { get; set; }
        /// <summary>
        /// 会员级别描述
        /// </summary>
        public string description { get; set; }
        /// <summary>
        /// 有效期限制天数；当有效方式为 2 时需要该值
        /// </summary>
        public int effectiveDays { get; set; }
        /// <summary>
        /// 起始有效开始日期；当有效方式为 1 时需要该值
        /// </summary>
        public string effectiveStartDate { get; set; }
        /// <summary>
        /// 有效方式 0 -永久有效; 1 - 指定有效日期; 2 - 开卡后恒定天数
        /// </summary>
        public int effectiveWay { get; set; }
        /// <summary>
        /// 优惠金额 领取优惠金额 0 – 不可领取; 大于0 – 可领取对应的金额
        /// </summary>
        public int financeAbility { get; set; }
        /// <summary>
        /// 优惠百分比 赠送百分比(存储现金倍率) 例如百分60，值为 60
        /// </summary>
        public int financeItemAbility { get; set; }
        /// <summary>
        /// 会员级别编号(前端自动生成)
        /// </summary>
        public string levelNo { get; set; }
        /// <summary>
        /// 级别名称
        /// </summary>
        public string levelName { get; set; }
        /// <summary>
        /// 级别消费额
        /// </summary>
        public decimal levelQuota { get; set; }
        /// <summary>
        /// 消费达到此次数升级到下一级 vip
        /// </summary>
        public decimal limitQuantity { get; set; }
        /// <summary>
        /// 商家ID
        /// </summary>
        public long merchantId { get; set; }
        /// <summary>
        /// 优惠折扣 每项优惠折扣 0-100 或者 优惠金额
        /// </summary>
        public decimal preferentialDiscount { get; set; }
        /// <summary>
        /// 优惠指定项目
        /// </summary>
        public string preferentialItem { get; set; }
        /// <summary>
        /// 优惠范围 1-全部; 2-指定项目 ; 3-指定分类 ; 4-指定规则 ; 5-不优惠 ; 6-指定规则除外
        /// </summary>
        public int preferentialRange { get; set; }
        /// <summary>
        /// 优惠方式  0-折扣方式 ; 1-优惠金额
        /// </summary>
        public int preferentialWay { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }
        /// <summary>
        /// 积分支持  0 -在等级下不可用; 1 - 在等级下可用
        /// </summary>
        public int scoredAbility { get; set; }
        /// <summary>
        /// 赠送积分 获得积分比率，对应充值金额转换为积分的比率，积分转换公式百分比为 scoredPay/100，如果 scoredPay 为 20 那么充值 100 元支付 100 * 100/20=500 积分
        /// </summary>
        public int scoredPay { get; set; }
        /// <summary>
        /// 状态 0 - 禁用; 1 - 启用
        /// </summary>
        public int status { get; set; }
    }
    #endregion

    #region 查询微信会员名相关的数据
    /// <summary>
    /// The fields are the same as in AppAccountInfo except faceFlag. A JSON body shaped for one
    /// binds to the other, and only that field is lost.
    /// </summary>
    public class WXAppAccountALL {
        /// <summary>
        /// This is the account string, bound by this exact key.
        /// </summary>
        public string appAccount { get; set; }
        /// <summary>
        /// This is the code string, bound by this exact key.
        /// </summary>
        public string appCode { get; set; }
        /// <summary>
        /// This is the name string, bound by this exact key.
        /// </summary>
        public string appName { get; set; }
        /// <summary>
        /// This is long here, as in AppAccountInfo.
        /// </summary>
        public long merchantId { get; set; }
        /// <summary>
        /// This is the display nickname, bound by this exact key.
        /// </summary>
        public string nickName { get; set; }
        /// <summary>
        /// This is the portrait string, kept as received.
        /// </summary>
        public string portrait { get; set; }
    }
    #endregion


}
