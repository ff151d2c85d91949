/*
 * Pairs one promotion plan with two item-level values, a special-price total and a commission
 * number, and keeps the plan as a replaceable reference.
 */
using System;

namespace PubConsole
{
    [Serializable]
    public class t_rm_plan_master_extend
    {
        #region 属性数据
        /// <summary>
        /// Initialised with a new plan, so PlanModel is never null unless null is assigned. The
        /// setter stores the given reference, not a copy.
        /// </summary>
        private t_rm_plan_master _master = new t_rm_plan_master();
        public t_rm_plan_master PlanModel//方案详细
        {
            get { return this._master; }
            set { this._master = value; }
        }

        /// <summary>
        /// The property has_spe_price reads and writes this field despite the differing name, and
        /// it defaults to 0M.
        /// </summary>
        private decimal _has_pre_price ;//该商品临时特价表特价总额(matI)
        public decimal has_spe_price//该商品临时特价表特价总额(matI)
        {
            get { return this._has_pre_price; }
            set { this._has_pre_price = value; }
        }

        private string _our_no = string.Empty;//佣金编号
        public string our_no//佣金编号
        {
            get { return this._our_no; }
            set { this._our_no = value; }
        }
        #endregion
    }
}
