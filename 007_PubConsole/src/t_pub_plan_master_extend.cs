/*
 * Wraps a plan with two extra values. A new wrapper already holds its own empty plan, so PlanModel
 * is not null unless a caller sets it so.
 */
using System;

namespace PubConsole
{
    [Serializable]
    public class t_pub_plan_master_extend
    {
        private t_pub_plan_master _master = new t_pub_plan_master();//特价活动
        /// <summary>
        /// Backs has_spe_price; it is a decimal and starts at zero.
        /// </summary>
        private decimal _has_pre_price=0;
        public t_pub_plan_master PlanModel { get { return _master; } set { _master = value; } }
        public decimal has_spe_price { get { return _has_pre_price; } set { _has_pre_price = value; } }  //是否生成特价下传

        private string _our_no = string.Empty;
        public string our_no { get { return _our_no; } set { _our_no = value; } }  //活动是否已下传至门店下拿活动中心服务
    }
}
