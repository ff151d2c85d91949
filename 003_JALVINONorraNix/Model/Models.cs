/*
 * Table and result models of the points calculation: the receipt's sale lines, payments and member
 * record as the POS hands them over in JSON, the rule rows loaded by InitAccParam, the rows AccDal
 * reads, and the result ComputerAcc returns. Only the columns the code reads are kept.
 */
using System;

namespace JALVINO.NorraNix.Models
{
    /// <summary>
    /// 积分计算结果
    /// </summary>
    public class VipAccResult
    {
        public decimal ln_vip_amount { get; set; }//积分金额
        public decimal ln_vip_acc_amount { get; set; }//积分
        public bool AccFlag { get; set; }//是否已计算
    }

    /// <summary>
    /// 销售流水
    /// </summary>
    public class t_rm_saleflow
    {
        public string branch_no { get; set; } = "";
        public string item_no { get; set; } = "";
        public string item_clsno { get; set; } = "";
        public decimal item_price { get; set; }//商品进价
        public decimal item_sale_price { get; set; }//商品售价
        public decimal sale_price { get; set; }
        public decimal sale_qnty { get; set; }
        public decimal source_price { get; set; }
        public decimal sup_ly_rate { get; set; }
        public decimal vip_acc_num { get; set; }//每件积分
        public char sell_way { get; set; } = 'A';
        public string spec_flag { get; set; } = "";
        public string spec_sheet_no { get; set; } = "";
        public string vip_acc_flag { get; set; } = "";
        public string item_sup_flag { get; set; } = "";
        public DateTime oper_date { get; set; }
    }

    /// <summary>
    /// 付款流水
    /// </summary>
    public class t_rm_payflow
    {
        public string branch_no { get; set; } = "";
        public string pay_way { get; set; } = "";
        public string memo { get; set; } = "";
        public string is_integral { get; set; } = "";//付款方式是否积分
        public decimal pay_amount { get; set; }
        public decimal sale_amount { get; set; }
        public char sell_way { get; set; } = 'A';
    }

    /// <summary>
    /// 会员资料
    /// </summary>
    public class t_rm_vip_info
    {
        public string card_id { get; set; } = "";
        public string acc_flag { get; set; } = "";
        public string bth_flag { get; set; } = "";//农历/公历
        public DateTime birthday { get; set; }
        public decimal acc_rate { get; set; }//积分系数
        // 门店服务(012)从云会员资料填入的其余字段
        public string card_type { get; set; } = "";
        public string type_name { get; set; } = "";
        public string vip_name { get; set; } = "";
        public string mobile { get; set; } = "";
        public char card_status { get; set; } = '1';
        public string price_type { get; set; } = "";
        public decimal discount { get; set; }
        public decimal acc_num { get; set; }
        public decimal dec_num { get; set; }
        public decimal consum_amt { get; set; }
        public string residual_amt { get; set; } = "";
        public string saving_flag { get; set; } = "";
        public int use_num { get; set; }
        public DateTime? vip_start_date { get; set; }
        public DateTime? vip_end_date { get; set; }
    }

    /// <summary>
    /// VIP卡返利设置
    /// </summary>
    public class t_rm_vip_set
    {
        public decimal vip_amt { get; set; }
        public string vip_item_cls { get; set; } = "";
    }

    /// <summary>
    /// 时段积分
    /// </summary>
    public class t_pc_price_flow
    {
        public decimal num1 { get; set; }
        public string item_no { get; set; } = "";
        public string branchlist { get; set; } = "";
        public DateTime work_date { get; set; }
    }

    /// <summary>
    /// 卡消费流水
    /// </summary>
    public class t_rm_card_paylist
    {
        public decimal vip_acc { get; set; }
        public decimal amount { get; set; }
    }

    /// <summary>
    /// 商品档案
    /// </summary>
    public class t_bd_item_info
    {
        public decimal sale_price { get; set; }
        public decimal price { get; set; }
        public decimal sup_ly_rate { get; set; }
        public decimal vip_acc_num { get; set; }
        public string vip_acc_flag { get; set; } = "";
        public string item_sup_flag { get; set; } = "";
        public string item_clsno { get; set; } = "";
    }
}
