/*
 * Filters a list of promotion plans into the set that applies to the current sale. Each input plan
 * is cloned, and every clone starts out selected. Two checks then clear plans: FG, FI, MG and MI
 * plans are dropped unless the terminal is a self-service POS. Some rule types are also dropped
 * once the VIP has reached that plan's purchase limit. If anything stays selected, the cleared
 * plans are removed. The result is read through lstRetPlan and isSelect.
 */
using System.Collections.Generic;
using System.Data.SQLite;

namespace PubConsole.BLL
{
    // 检测VIP是否已超限购
    // 是否是会员方案
    // 自选中促销
    internal class PromoteSel
    {
        private SpContext spCont = SpContext.GetMcContext();
        t_rm_vip_info _logVipInfo;
        public bool isSelect;
        // 已筛选数据
        private List<t_rm_plan_master> _lstRetPlan = new List<t_rm_plan_master>();
        public List<t_rm_plan_master> lstRetPlan
        {
            get { return _lstRetPlan; }
        }

        private List<t_rm_plan_master> _selectedPlan = new List<t_rm_plan_master>();
        private PromoteBll _promoteBll = new PromoteBll();

        public PromoteSel(List<t_rm_plan_master> listMaster,t_rm_vip_info vipInfo)
        {
            _logVipInfo = vipInfo;
            string logVipID = string.Empty;
            lstRetPlan.Clear();

            foreach (t_rm_plan_master plan in listMaster)
            {
                // The flags and limits below are set on these clones, not on the entries of
                // listMaster.
                t_rm_plan_master m = plan.Clone() as t_rm_plan_master;
                _lstRetPlan.Add(m);
            }
            // 已选中的List
            _selectedPlan.Clear();
            // 检索所有规则这里默认是选中的
            _lstRetPlan.ForEach(p => p.select_flag = true );
            this.isSelect = false;
            // logVipID stays empty unless the server is connected and the VIP has a card id. An
            // empty logVipID skips the purchase-limit check further down.
            if (spCont.SParam.SGConn.IsConnectServer
                && _logVipInfo != null && !string.IsNullOrEmpty(_logVipInfo.card_id))
            {
                logVipID = SISString.TryStr(_logVipInfo.card_id);
                string logCardType = SISString.TryStr(_logVipInfo.card_type); ;
            }
            for (int i = 0; i < _lstRetPlan.Count; i++)
            {
                if ( _lstRetPlan[i].select_flag)
                {
                    // FG,FI,MG,MI仅自助收银时参与
                    if (_lstRetPlan[i].rule_no == "FG" || _lstRetPlan[i].rule_no == "FI"
                        || _lstRetPlan[i].rule_no == "MG" || _lstRetPlan[i].rule_no == "MI") {
                        if (!spCont.SParam.is_SelfPos) {
                            _lstRetPlan[i].select_flag = false; 
                            continue;
                        }
                    }

                    if ( _lstRetPlan[i].rule_no == "FG" || _lstRetPlan[i].rule_no == "FI" || _lstRetPlan[i].rule_no == "MG"
                        || _lstRetPlan[i].rule_no == "FL" || _lstRetPlan[i].rule_no == "ML" || _lstRetPlan[i].rule_no == "FV" 
                        || _lstRetPlan[i].rule_no == "FR")
                    {
                        // An MG plan with vip_limit of -1 first takes its limit from the plan rule
                        // value VLIM1. The limit check below then uses that value.
                        if (_lstRetPlan[i].rule_no == "MG" && _lstRetPlan[i].vip_limit==-1)
                        {
                            _lstRetPlan[i].vip_limit = _promoteBll.GetPlanRuleValue(_lstRetPlan[i].plan_no, "VLIM1");
                        }
                        // 会员已达限购次数时不再选中
                        if ( logVipID.Length > 0 && _lstRetPlan[i].vip_limit > 0)
                        {
                            // The count is compared with vip_limit. For example, with a limit of 2
                            // and a returned count of 2, the plan is cleared.
                            int cnt = _promoteBll.GetVipLimitCount(_lstRetPlan[i].plan_no, _lstRetPlan[i].range_flag
                                , _lstRetPlan[i].Buy_Item, _lstRetPlan[i].confirm_date, logVipID, false);
                            if (cnt >= _lstRetPlan[i].vip_limit)
                            {
                                _lstRetPlan[i].select_flag = false;
                                continue;
                            }
                        }
                    }
                    // isSelect is set by any plan that passes both checks, so it records whether
                    // at least one plan survived.
                    isSelect = true;
                }
            }
            // When no plan survives, the method returns here and the list keeps every clone with
            // select_flag false. Callers can tell this case apart by isSelect.
            if (!isSelect) return;
            _lstRetPlan.RemoveAll((a) => { return a.select_flag == false; });
        }

     
    }

}
