namespace JALVINO.SH.Service.DTO
{
    /// <summary>
    /// 支付明细及会员卡号绑定数据传输用的DTO
    /// </summary>
    public class PaywayItemNoDTO
    {
        /// <summary>
        /// 门店
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 交易日期
        /// </summary>
        public string oper_date { get; set; }

        /// <summary>
        /// 交易单号
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 支付方式
        /// </summary>
        public string pay_way { get; set; }

        /// <summary>
        /// 供应商
        /// </summary>
        public string supcust_no { get; set; }

        /// <summary>
        /// 支付金额
        /// </summary>
        public decimal pay_amount { get; set; }

        /// <summary>
        /// 会员扣减者次数或金额
        /// </summary>
        public decimal vip_amount { get; set; }
        /// <summary>
        /// 备注字段1
        /// </summary>
        public string other1 { get; set; }
        /// <summary>
        /// 备注字段2
        /// </summary>
        public string other2 { get; set; }
        /// <summary>
        /// 备注字段3
        /// </summary>
        public string other3 { get; set; }
        /// <summary>
        /// 备注字段4
        /// </summary>
        public decimal num1 { get; set; }
        /// <summary>
        /// 备注字段5
        /// </summary>
        public decimal num2 { get; set; }
        /// <summary>
        /// 备注字段6
        /// </summary>
        public decimal num3 { get; set; }

        /// <summary>
        /// 发换卡标志
        /// </summary>
        public string com_flag { get; set; }
    }
}
