/*
 * Runs the random FW promotions for a sale. For instant-reduction plans, meaning those with no
 * gift list, it loads the quantity and amount already issued. Plans whose quantity or amount cap
 * has been reached are dropped. The plan with the highest Buy_Qty_Money is then picked and a 1–100
 * roll is made against its rn_rate. If the roll passes, it either returns a PromRnInfo with a
 * random reduction amount, or adds the plan's gifts to listGift and to the sale lines' Gift_Msg.
 * Every other outcome returns null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace PubConsole
{
    public class PromoteForFW
    {
        private SpContext spCont = SpContext.GetMcContext();
        public PromRnInfo ExecResultFW(string stockNo, List<t_rm_saleflow> listSaleFlow, List<t_rm_plan_master> lstPlanMaster,
           PromoteBll promoteBll, List<t_rm_plan_gift> listGift)
        {
            string strLog = string.Empty;
            // FindAll builds a new list, so the removal and reordering below leave lstPlanMaster
            // intact. The master objects themselves are shared, so the rn_sold values written here
            // also land in the caller's plans.
            List<t_rm_plan_master> lstFW = lstPlanMaster.FindAll(a => a.rule_no == "FW");
            #region 金额未超过上限,筛选团
            foreach (t_rm_plan_master master in lstFW)
            {
                //1.赠券2.立减
                string PlanType = master.GiftList != null && master.GiftList.Count > 0 ? "1" : "0";//送立减类型判别
                if (PlanType == "0")
                {
                    var dtProm = promoteBll.GetPromRn(stockNo, master.plan_no, master.row_id.ToString(), master.Buy_Item, 0);
                    if (dtProm != null && dtProm.Rows.Count > 0)
                    {//下面两个赋值是为了方便下边计算方案倍数处理
                        master.rn_sold_qty = SISString.TryDec(dtProm.Rows[0]["qty"]);
                        master.rn_sold_amt = SISString.TryDec(dtProm.Rows[0]["amt"]);
                    }
                }
                strLog += string.Format("plan_no:{0},row_id:{1},{2}", master.plan_no, master.row_id, PlanType == "0" ? "立减" : "送券");
            }
            if (!string.IsNullOrEmpty(strLog)) { LogWriter.WriteLog(strLog); }
            #endregion
            // A cap of 0 or less is not applied. For example, with rn_max_q 10 and rn_sold_qty 10,
            // the plan is removed. Gift plans are checked against whatever rn_sold values they
            // already carried.
            lstFW.RemoveAll(item => (item.rn_max_q <= item.rn_sold_qty && item.rn_max_q > 0) || (item.rn_max_m <= item.rn_sold_amt && item.rn_max_m > 0));
            #region 符合条件
            if (lstFW != null && lstFW.Count > 0)
            {
                #region 计算方案倍数
                lstFW = lstFW.OrderBy(o => o.rule_no).ThenByDescending(o => o.Buy_Qty_Money).ToList();//先按规则类型大概降序排序,金额默认ASC转DESC==>否则等于相同值时排序导致lstFW[0]取非先前同值时FW
                // Every entry has rule_no FW, so the first sort key ties. The stable sort
                // therefore puts the largest Buy_Qty_Money first.
                t_rm_plan_master master = lstFW[0];
                //1.赠券2.立减
                string PlanType = master.GiftList != null && master.GiftList.Count > 0 ? "1" : "0";//送立减类型判别
                #region 获取随机数
                Random random = new Random();
                int pitchon = random.Next(1, 101);
                LogWriter.WriteLog(string.Format("随机因子:{0}", pitchon));
                #endregion
                // Next(1, 101) yields 1 to 100. With an rn_rate of 0.3, the roll passes for the 30
                // values from 1 to 30.
                if (pitchon <= (100 * master.rn_rate))//是否通过随机数验证
                {
                    if (PlanType == "0")
                    {//送立减立即计算返回
                        // The bounds are turned into whole cents so an integer random draw can be
                        // used. For example, bounds of 1.5 and 3 become 150 and 300. Next(150,
                        // 301) then gives an amount from 1.50 to 3.00 inclusive.
                        int num1 = Convert.ToInt32((Math.Round(Convert.ToDecimal(master.rn_num_s), 2, MidpointRounding.AwayFromZero)) * 100);
                        int num2 = Convert.ToInt32(Math.Round(Convert.ToDecimal(master.rn_num_e), 2, MidpointRounding.AwayFromZero) * 100);
                        decimal rnspecAmt = Convert.ToDecimal(random.Next(num1, num2 + 1)) / 100;
                        PromRnInfo rnInfo = new PromRnInfo();
                        rnInfo.plan_no = master.plan_no;
                        rnInfo.range_flag = master.range_flag;
                        rnInfo.item_no = master.Buy_Item;
                        rnInfo.row_id = master.row_id;
                        rnInfo.specAmt = rnspecAmt;
                        LogWriter.WriteLog("随机立减促销单据号：" + master.plan_no + " 立减金额" + rnspecAmt.ToString("0.00") + "元（方案返回，非最终结果）");
                        return rnInfo;
                    }
                    //送券处理和普通处理方式完全一致
                    master.Result_Item_Qty = 0;
                    // Each gift gets its plan, its excluded payment methods and a quantity of at
                    // least 1. It is always added to listGift.
                    foreach (t_rm_plan_gift giftItem in master.GiftList)
                    {
                        giftItem.plan_no = master.plan_no;
                        giftItem.no_paywaylist = master.no_paywaylist;//排除付款方式
                        if (giftItem.Qty == 0)
                            giftItem.Qty = 1;

                        master.Result_Item_Qty += giftItem.Qty;
                        //保存赠品串
                        string giftGroup = string.Format("{0},{1},{2},{3},{4}|",
                            master.plan_no, master.row_id, master.range_flag, giftItem.Qty, giftItem.RulePara);
                        // The pipe-ended group is appended to the first sale line whose Gift_Msg
                        // stays within 1000 characters. If no line has room, the group is stored
                        // on no line.
                        foreach (t_rm_saleflow saleItem in listSaleFlow)
                        {
                            if ((saleItem.Gift_Msg + giftGroup).Length <= 1000)
                            {
                                saleItem.Gift_Msg += giftGroup;
                                break;
                            }
                        }
                        listGift.Add(giftItem);
                    }
                }
                #endregion
            }
            #endregion
            // Reached when no plan survives, when the roll fails, or after gift handling. Gift
            // results reach the caller only through listGift and Gift_Msg.
            return null;
        }

    }
}
