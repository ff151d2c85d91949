using System.Collections.Generic;

namespace PubConsole.YunVip
{
	/// <summary>
	/// One page of import error records with paging counts from the service.
	/// </summary>
	public class PageDataListRe:ReVipDTOBase
	{
        /// <summary>
        /// 当前页
        /// </summary>
        public int current { get; set; }
        /// <summary>
        /// 每页记录数量（等于请求值）
        /// </summary>
        public int size { get; set; }
        /// <summary>
        /// 总数
        /// </summary>
        public int total { get; set; }
        /// <summary>
        /// 记录集合
        /// </summary>
        public List<PageData> records { get; set; }
	}

    /// <summary>
    /// 返回给前端修改数据集合
    /// </summary>
	public class PageData
    {
        /// <summary>
        /// 账户积分
        /// </summary>
        public decimal accountScore { get; set; }
        /// <summary>
        /// 地址（短文本）
        /// </summary>
        public string address { get; set; }
        /// <summary>
        /// 是否有生日 0否,1是,2空
        /// </summary>
        public int birthFlag { get; set; }
        /// <summary>
        /// 服务站ID
        /// </summary>
        public long branchId { get; set; }
        /// <summary>
        /// 服务站名称
        /// </summary>
        public string branchName { get; set; }
        /// <summary>
        /// 服务站编号
        /// </summary>
        public string branchNo { get; set; }
        /// <summary>
        /// 卡面印刷号，可用于唯一标识会员，最大长度20个字符
        /// </summary>
        public string cardFaceNo { get; set; }
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string cardNo { get; set; }
        /// <summary>
        /// 现金余额
        /// </summary>
        public decimal cashAmount { get; set; }
        /// <summary>
        /// 会员证件号
        /// </summary>
        public string certNo { get; set; }
        /// <summary>
        /// 会员证件类型
        /// </summary>
        public int certType { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public string createdTime { get; set; }
        /// <summary>
        /// 删除标志
        /// </summary>
        public int deleted { get; set; }
        /// <summary>
        /// 邮箱（短文本）
        /// </summary>
        public string email { get; set; }
        /// <summary>
        /// 卡有效期截止时间
        /// </summary>
        public string endDate { get; set; }
        /// <summary>
        /// 编号
        /// </summary>
        public long id { get; set; }
        /// <summary>
        /// 发卡时间
        /// </summary>
        public string issuedDate { get; set; }
        /// <summary>
        /// 会员级别ID
        /// </summary>
        public long levelId { get; set; }
        /// <summary>
        /// 会员级别名称
        /// </summary>
        public string levelName { get; set; }
        /// <summary>
        /// 会员级别编号
        /// </summary>
        public string levelNo { get; set; }
        /// <summary>
        /// 限制消费次数(0:不限 大于0 有限制次数)
        /// </summary>
        public int limitQuantity { get; set; }
        /// <summary>
        /// 婚姻状况(0保密1未婚2已婚3离异)
        /// </summary>
        public int marriage { get; set; }
        /// <summary>
        /// 会员生日
        /// </summary>
        public string memberBirthday { get; set; }
        /// <summary>
        /// 手机
        /// </summary>
        public string memberMobile { get; set; }
        /// <summary>
        /// 姓名
        /// </summary>
        public string memberName { get; set; }
        /// <summary>
        /// 会员性别(0保密1男2女)
        /// </summary>
        public int memberSex { get; set; }
        /// <summary>
        /// 商户ID
        /// </summary>
        public long merchantId { get; set; }
        /// <summary>
        /// 微信openid
        /// </summary>
        public string openId { get; set; }
        /// <summary>
        /// 最后操作人
        /// </summary>
        public string operateId { get; set; }
        /// <summary>
        /// 会员卡密码
        /// </summary>
        public string passwordPlain { get; set; }
        /// <summary>
        /// 赠送余额
        /// </summary>
        public decimal pettyAmount { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string remark { get; set; }
        /// <summary>
        /// 会员卡号是否为重复项
        /// </summary>
        public int repeatCardNo { get; set; }
        /// <summary>
        /// 会员卡面号重复 (1:重复)
        /// </summary>
        public int repeatFaceNo { get; set; }
        /// <summary>
        /// 手机号重复(1:重复)
        /// </summary>
        public int repeatMobile { get; set; }
        /// <summary>
        /// 会员卡有效期开始时间
        /// </summary>
        public string startDate { get; set; }
        /// <summary>
        /// 会员状态
        /// </summary>
        public int status { get; set; }
        /// <summary>
        /// 电话
        /// </summary>
        public string telephone { get; set; }

    }
}
