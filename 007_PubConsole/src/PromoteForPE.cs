/*
 * Applies the balance promotion to one item: it clears earlier results on the item's lines, splits
 * its eligible lines into single-unit lines, then gives the plan's Result_Price to every second
 * unit in list order. listSaleFlow is changed in place, and split-off lines are appended at its
 * end. Lines with sell_way "C" are never touched. "B" lines are counted but are neither split nor
 * priced. With IsSpecPriceNotJoinPE on, lines already sold below source_price are kept out.
 */
namespace PubConsole
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// 平衡促销
    /// </summary>
    public class PromoteForPE
    {
        private SpContext spCont = SpContext.GetMcContext();
        /// <summary>
        /// 执行平衡促销，把平衡数量外的商品变成单数；
        /// </summary>
        /// <param name="listSaleFlow"></param>
        /// <param name="lstPlan"></param>
        /// <param name="curSale">当前销售商品</param>
        /// <param name="isSumItem"></param>
        /// <param name="cardId"></param>
        /// <returns></returns>
        public bool ExecForPE(List<t_rm_saleflow> listSaleFlow, List<t_rm_plan_master> lstPlan, t_rm_saleflow curSale, bool isSumItem, string cardId = "")
        {
            //如果此商品已启用单品促销,则不算平衡促销
            if (curSale.promote_flag.Equals("N"))
            {
                return false;
            }

            //先开启一次目的是为了防止修改平衡商品数量时计算错误
            decimal saleQty = 0;
            // Holds the remainder clone from one splitting pass. It is added only after the inner
            // foreach ends, because adding during enumeration would throw, and it is reset to null
            // for the next pass.
            t_rm_saleflow tempSaleFlow = null;
            foreach (t_rm_saleflow saleflow in listSaleFlow)
            {
                if (saleflow.sell_way == "C")
                { continue; }
                // A below-source price does not exclude a line that carries this item's own PE
                // plan, so lines discounted by an earlier run of this promotion are still counted
                // and reset.
                if (this.spCont.SParam.IsSpecPriceNotJoinPE && saleflow.sale_price < saleflow.source_price
                    && !lstPlan.Exists(a => a.range_flag == "I" && a.Buy_Item.ToUpper() == saleflow.item_no.ToUpper() && a.rule_no.Equals("PE") && a.plan_no.Equals(saleflow.plan_no)))
                { //不参与平衡促销，根据参数
                    continue; 
                }
                if (saleflow.item_no.ToUpper().Equals(curSale.item_no.ToUpper()))
                {
                    saleQty += saleflow.sale_qnty;
                    if (lstPlan.Exists(a => a.range_flag == "I" && a.Buy_Item.ToUpper() == saleflow.item_no.ToUpper() && a.rule_no.Equals("PE") && a.plan_no.Equals(saleflow.plan_no)))
                    { 
                        PromotionHelper.ResetSaleflow(saleflow, true); 
                    } 
                }
            }
            // Pairing needs at least two units; a total of 0 or 1 leaves nothing to discount.
            if (saleQty <= 1/*可能平衡数量为零*/)
            {
                return false;
            }
            //找到单品平衡促销规则
            t_rm_plan_master plan = lstPlan.Find(a => a.range_flag == "I" && a.Buy_Item.ToUpper() == curSale.item_no.ToUpper());
            if (plan == null)
            {
                return false;
            }
            if (plan.VipNew_Flag == "1" && !PromotionHelper.CheckVipnewFlag(cardId, "I", plan.plan_no))
            {
                return false;
            }

            decimal plan_inQty = plan.VipnewInqty;
            bool isLimitQty = plan.VipnewInqty > 0;

            //计算每个销售数据商品获取的结果，设置正确的单价
            if (!isSumItem)
            {
                int is_double = 1;
                // Each pass splits one unit off the first eligible line above quantity 1: that
                // line keeps 1, and a clone with flow_id 0 carries the rest. Example: a line of 3
                // becomes 1 + 2, then the clone becomes 1 + 1. Passes beyond that find nothing to
                // split and add nothing.
                for (int i = 0; i < saleQty - 1; i++)
                {
                    foreach (t_rm_saleflow saleflow in listSaleFlow)
                    {
                        if (saleflow.sell_way == "C") continue;
                        if (saleflow.sell_way == "B" ) continue;

                        if (this.spCont.SParam.IsSpecPriceNotJoinPE && saleflow.sale_price < saleflow.source_price)
                        {
                            //不参与平衡促销，根据参数
                            continue;
                        }

                        if (saleflow.item_no.ToUpper().Equals(curSale.item_no.ToUpper()) && saleflow.sale_qnty > 1)
                        {
                            tempSaleFlow = saleflow.Clone() as t_rm_saleflow;
                     
                            tempSaleFlow.flow_id = 0;
                            tempSaleFlow.sale_qnty = saleflow.sale_qnty - 1;
                            PromotionHelper.ResetSaleflow(tempSaleFlow, false);

                            saleflow.sale_qnty = 1;
                            PromotionHelper.ResetSaleflow(saleflow, false); 
                      
                            break;
                        }
                         
                    }
                    if (tempSaleFlow != null)
                    {
                        listSaleFlow.Add(tempSaleFlow);
                        tempSaleFlow = null;
                    }
                }
                // is_double is the 1-based position among the item's eligible single-unit lines,
                // so it equals the unit's position.
                foreach (t_rm_saleflow saleflow in listSaleFlow)
                {
                    if (isLimitQty && plan_inQty <=0 )
                    { continue; }
                    if (saleflow.sell_way == "C")  continue;
                    if (saleflow.sell_way == "B") continue;
                    if (this.spCont.SParam.IsSpecPriceNotJoinPE && saleflow.sale_price < saleflow.source_price)
                    {
                        //不参与平衡促销，根据参数
                        continue;
                    }
                    if (saleflow.item_no.ToUpper().Equals(curSale.item_no.ToUpper()))
                    {
                        #region 双数
                        if (is_double%2 == 0)
                        {
                            // Even positions take Result_Price only when it is lower than the
                            // line's price. For a member, they also take it when it equals both
                            // sale_price and vip_price while sale_price differs from source_price.
                            if (saleflow.sale_price > plan.Result_Price || (!string.IsNullOrEmpty(cardId) && plan.Result_Price == saleflow.sale_price && plan.Result_Price == saleflow.vip_price && saleflow.source_price != saleflow.sale_price ))
                            {
                                PromotionHelper.SetResultToSaleflow(saleflow, plan.Result_Price, plan.plan_no, 2);
                                saleflow.spec_flag = "pe";
                                saleflow.dec_rate = plan.dec_rate;
                            }
                        }
                        #endregion

                        #region 单数
                        if (is_double%2 == 1)  //时按原价计算的单数
                        {
                            // For these two product ids, odd positions are tagged with the plan at
                            // their current price. They are set to source_price instead when the
                            // line is already flagged "pv" under a Multiple_Flag "1" plan.
                            if (this.spCont.SParam.ProductId.ToLower() == "isszmv10" || this.spCont.SParam.ProductId == "48")
                            {//特定版本平衡促销后计算价格需要特殊处理
                                if (!string.IsNullOrEmpty(saleflow.spec_flag) && saleflow.spec_flag.ToLower().Contains("pv") && plan.Multiple_Flag == "1")
                                {
                                    PromotionHelper.SetResultToSaleflow(saleflow, saleflow.source_price, plan.plan_no, 2);
                                }
                                else
                                {
                                    PromotionHelper.SetResultToSaleflow(saleflow, saleflow.sale_price, plan.plan_no, 2);
                                }
                                saleflow.spec_flag = "pe";
                            }
                        }
                        #endregion
                        is_double++;
                        plan_inQty--;
                    }
                }
            }
            return true;
        }
    }
}
