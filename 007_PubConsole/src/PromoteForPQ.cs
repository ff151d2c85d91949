/*
 * Applies single-item promotions to the item just sold. Earlier results of its own PQ plans are
 * cleared, then every single-item plan whose threshold the item's total reaches is tried in
 * lstPlan order. Without Multiple_Flag, the plan price goes to every matching line. With
 * Multiple_Flag "1", only units past the threshold get it, and a line is split where the threshold
 * falls. listSaleFlow is changed in place.
 */
namespace PubConsole
{
    using System.Collections.Generic;
    using System.Windows.Forms;

    /// <summary>
    /// 单品促销
    /// </summary>
    public class PromoteForPQ
    {
        private SpContext spCont = SpContext.GetMcContext();
        /// <summary>
        /// 执行单品促销
        /// </summary>
        /// <param name="listSaleFlow"></param>
        /// <param name="lstPlan"></param>
        /// <param name="curSale">当前销售商品</param>
        /// <param name="cardId"></param>
        public bool ExecForPQ(List<t_rm_saleflow> listSaleFlow, List<t_rm_plan_master> lstPlan, t_rm_saleflow curSale, string cardId = "")
        {
            if (curSale.promote_flag.Equals("N"))
            { 
                return false; 
            }
            // Totals the item over non-"C" lines. Lines carrying the item's own PQ plan are reset
            // so the recount starts from normal prices.
            decimal saleQty = 0;
            //先开启一次目的是为了防止修改单品商品数量时计算错误
            foreach (t_rm_saleflow saleflow in listSaleFlow)
            {
                if (saleflow.sell_way == "C") continue;//不判断积分券的促销
                if (saleflow.item_no.ToUpper().Equals(curSale.item_no.ToUpper()))
                {
                    saleQty += saleflow.sale_qnty;
                    if (lstPlan.Exists(a => a.range_flag == "I" && a.Buy_Item.ToUpper() == saleflow.item_no.ToUpper() && a.rule_no.Equals("PQ") && a.plan_no.Equals(saleflow.plan_no)))
                    {
                        PromotionHelper.ResetSaleflow(saleflow,true); 
                    }
                }
            }

            //找到单品促销规则
            List<t_rm_plan_master> plans = lstPlan.FindAll(a => a.range_flag == "I" && a.Buy_Item.ToUpper() == curSale.item_no.ToUpper() && a.Buy_Qty_Money <= System.Math.Abs(saleQty));
            foreach (t_rm_plan_master plan in plans)
            {
                if (plan.VipNew_Flag == "1" && !PromotionHelper.CheckVipnewFlag(cardId, "I", plan.plan_no))
                {//新会员专享
                    continue;
                }
                decimal curQty = 0;
                // An index loop is used because lines are inserted into listSaleFlow while it is
                // walked.
                for (int i = 0; i < listSaleFlow.Count; i++)
                {
                    if (listSaleFlow[i].sell_way == "C") continue;//不判断积分券的促销
                    if (listSaleFlow[i].promote_flag.Equals("N")) continue;//如果商品不参加促销（单品、会员、组合、平衡）

                    LogWriter.WriteLog("每会员限次:" + plan.vip_limit.ToString(), false);
                    if (plan.vip_limit <= 0 || CheckVipusetime(cardId, "0",plan.plan_no, plan.Buy_Item, plan.vip_limit))
                    {//每会员限次
                        LogWriter.WriteLog("会员每日限次:" + plan.limit.ToString(), false);
                        if (plan.limit <= 0 || CheckVipusetime(cardId, "1",plan.plan_no, plan.Buy_Item, plan.limit))
                        {//会员每日限次
                            // Only lines of this item whose price would go down are affected, plus
                            // member lines priced at both the plan and vip price while off
                            // source_price. Other lines do not add to curQty.
                            if (listSaleFlow[i].item_no.ToUpper().Equals(curSale.item_no.ToUpper()) && (plan.Result_Price < listSaleFlow[i].sale_price || (!string.IsNullOrEmpty(cardId) && plan.Result_Price == listSaleFlow[i].sale_price && plan.Result_Price == listSaleFlow[i].vip_price && listSaleFlow[i].source_price != listSaleFlow[i].sale_price))) //单品金额高于原价不做处理；vip_price == sale_price,source_price != sale_price时单品生效
                            {
                                if (plan.Multiple_Flag == "1")
                                {
                                    curQty += listSaleFlow[i].sale_qnty;
                                    // The comparison is strictly greater: with threshold 2 and a
                                    // total of exactly 2, nothing is discounted.
                                    if (curQty > plan.Buy_Qty_Money)
                                    {
                                        //计算出比较差值
                                        decimal itemp = curQty - listSaleFlow[i].sale_qnty;
                                        // If the threshold falls inside this line, the first part
                                        // is split off at normal price. Example: with threshold 2
                                        // and a line of 5, itemp is 0, so a reset clone of 2 is
                                        // inserted before the line, the line keeps 3, and i moves
                                        // back onto it so those 3 get the plan price. A following
                                        // line of 1 has itemp 5 and is priced whole.
                                        if (itemp < plan.Buy_Qty_Money)
                                        {
                                            //重新计算单据，插入销售数据
                                            t_rm_saleflow tempsale = listSaleFlow[i].Clone() as t_rm_saleflow;
                                            tempsale.flow_id = 0;
                                            tempsale.sale_qnty = plan.Buy_Qty_Money - itemp;
                                            PromotionHelper.ResetSaleflow(tempsale, false);
                                            listSaleFlow[i].sale_qnty -= tempsale.sale_qnty;
                                            listSaleFlow.Insert(i, tempsale);
                                            i += 1;
                                        }
                                        PromotionHelper.SetResultToSaleflow(listSaleFlow[i], plan.Result_Price, plan.plan_no, 2);
                                        listSaleFlow[i].spec_flag = "pq";
                                        listSaleFlow[i].dec_rate = plan.dec_rate;
                                    }
                                }
                                else
                                {
                                    // Without the multiple flag, every matching line gets the plan
                                    // price.
                                    PromotionHelper.SetResultToSaleflow(listSaleFlow[i], plan.Result_Price, plan.plan_no, 2); 
                                    listSaleFlow[i].spec_flag = "pq";
                                    listSaleFlow[i].dec_rate = plan.dec_rate; 
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 判断会员可用
        /// </summary>
        /// <returns></returns>
        private bool CheckVipusetime(string cardId, string range, string planno, string item, decimal time)
        {
     
            // Without a card number, limited plans never apply.
            if (cardId == string.Empty)
            {
                return false;
            }
            //门店屏蔽WCF调用
            if ("isszmbalv8".IndexOf(spCont.SParam.ProductId.ToLower()) >= 0)
            {
                //查询前台公用参数
                GCommonBll cdbl = new GCommonBll(this.spCont.SParam.dbHelper);
                string enable_scs = cdbl.GetSysParm(this.spCont.SParam.BranchNo, "pos_enable_scs", "0");
                if (enable_scs == "1")
                {
                    return false;
                }
            }
            else
            {
                if (this.spCont.SParam.enabled_wcf == "1")
                {
                    return false;
                }
            }

            // The plan is allowed only online and only while the server's usage count is below the
            // limit; the count is logged before the comparison.
            if (this.spCont.SParam.SGConn.IsConnectServer)
            {
                object ds = this.spCont.SParam.SGConn.ServerDal.CheckVipusetime(cardId, range, planno, item);
                LogWriter.WriteLog("销售超次:" + range + "/" + planno + "/" + item + "/" + time.ToString()+"/"+ds.ToString(), false);
                if (SISString.TryInt(ds) >= time)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
            return true;
        }
    }
}
