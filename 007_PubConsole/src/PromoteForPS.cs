/*
 * Applies a per-item special-price promotion to the lines of one ticket that carry curSale's item.
 * ExecForPS picks the newest matching plan and rejects it when a card, server connection or
 * new-member check fails. It then turns the plan's limit, minus what the card already bought (from
 * PromoteBll.GetSoldQty), into minQty, the units this ticket may still get at the promo price. It
 * walks listSaleFlow, repricing whole lines while the quota lasts and splitting at most one line
 * at the quota boundary. The split-off remainder is appended after the loop, and flags in
 * spCont.SParam switch store-specific branches.
 */
namespace PubConsole
{
    using System;
    using System.Collections.Generic;

    public class PromoteForPS
    {
        /// <summary>
        /// Shared context whose SParam supplies the connection state, ProductId and PosReturnTj
        /// switch read throughout ExecForPS.
        /// </summary>
        private SpContext spCont = SpContext.GetMcContext();

        /// <summary>
        /// Returns false when nothing can apply (flag N, no plan, missing card, offline limit,
        /// failed new-member check or no quota left), otherwise true even if no line was repriced;
        /// lines are changed in place and one new line may be appended.
        /// </summary>
        public bool ExecForPS(List<t_rm_saleflow> listSaleFlow, List<t_rm_plan_master> lstPlan, t_rm_saleflow curSale, string cardId)
        {
            if (curSale.promote_flag.Equals("N"))
            {
                return false;
            }
            t_rm_saleflow leftSale1 = null;

            // Only item-range plans whose Buy_Item equals the item number case-insensitively;
            // curSale's number is trimmed but Buy_Item is not.
            List<t_rm_plan_master> list = lstPlan.FindAll((a) => a.range_flag == "I" && a.Buy_Item.ToUpper() == curSale.item_no.ToUpper().Trim());
            if ((list != null) && (list.Count > 1))
            {
                // Descending by confirm_date, so list[0] is the most recently confirmed plan.
                list.Sort((x, y) => -x.confirm_date.CompareTo(y.confirm_date));
            }
            if ((list == null) || (list.Count == 0))
            {
                return false;
            }
            t_rm_plan_master plan = list[0]; //最新的方案
            //判断限购类型，如果计算会员限购，并且没有传卡，不能做
            if ((((plan.card_limit == "1") || (plan.card_limit == "3")) || ((plan.card_limit == "4") || ((plan.card_limit == "5") || (plan.card_limit == "6"))) || (plan.VipNew_Flag == "1")) && string.IsNullOrEmpty(cardId))
            {
                // Limit types 1 and 3 to 6, and new-member plans, need a card because the history
                // lookup and the member check both key on cardId.
                return false;
            }
            //判断是否断网，断网只支持不计算限量
            if ((((plan.card_limit == "1") || (plan.card_limit == "3")) || ((plan.card_limit == "4") || ((plan.card_limit == "5") || (plan.card_limit == "6") || (plan.card_limit == "7")))) && (!this.spCont.SParam.IsConnectServer && this.spCont.SParam.ProductId.ToLower() != "sxposflag10"))
            {
                // Offline, types 1 and 3 to 7 cannot read server sales history so they are
                // refused; type 2 (per ticket only) still works, and the sxposflag10 product skips
                // this gate.
                LogWriter.WriteLog(string.Format("断网,方案[{0}],不支持此限量类型[card_limit:{1}]", plan.plan_no, plan.card_limit), false);
                return false;
            }
            //新旧会员
            if (plan.VipNew_Flag == "1" && !PromotionHelper.CheckVipnewFlag(cardId, "I", plan.plan_no))
            {
                return false;
            }
            // 999 acts as no cap; it stays so when Add_Qty_Money is 0 or less, since every limit
            // branch below needs a positive limit.
            decimal minQty = 999;//单张小票最大可做件数
            decimal Add_Qty_Money = plan.Add_Qty_Money;//限量数
            decimal hadsoldQty = 0;//历史成交量
            PromoteBll bll = new PromoteBll();

            // Types 1, 3, 4 and 5 use the same rule: remaining = limit minus the card's history
            // for this plan and item. Example: limit 5 with 3 sold gives minQty 2; 5 or more sold
            // gives 0 or less and the method returns false below.
            if((plan.card_limit == "1")
                && (Add_Qty_Money > 0m) 
                && (!string.IsNullOrEmpty(cardId)))
            {
                hadsoldQty = bll.GetSoldQty(plan.card_limit, plan.plan_no, cardId, curSale.item_no);
                //历史成交数量候结算时已经保存，所以Add_Qty_Money要建去
                Add_Qty_Money -= hadsoldQty;
                if (Add_Qty_Money < minQty)
                {
                    minQty = Add_Qty_Money;
                }
            }
            // Type 2 caps the ticket at the full limit without any history, so it needs neither a
            // card nor a connection.
            if((plan.card_limit == "2") && (Add_Qty_Money > 0m))
            {
                minQty = Add_Qty_Money;
            }
            if ((plan.card_limit == "3")
                && (Add_Qty_Money > 0m) 
                && (!string.IsNullOrEmpty(cardId)))
            {
                hadsoldQty = bll.GetSoldQty(plan.card_limit, plan.plan_no, cardId, curSale.item_no);
                Add_Qty_Money -= hadsoldQty;
                if (Add_Qty_Money < minQty)
                {
                    minQty = Add_Qty_Money;
                }
            }
            if ((plan.card_limit == "4") 
                && (Add_Qty_Money > 0) 
                && (!string.IsNullOrEmpty(cardId)))
            {
                hadsoldQty = bll.GetSoldQty(plan.card_limit, plan.plan_no, cardId, curSale.item_no);
                Add_Qty_Money -= hadsoldQty;
                if (Add_Qty_Money < minQty)
                {
                    minQty = Add_Qty_Money;
                }
            }
            if ((plan.card_limit == "5") 
                && (Add_Qty_Money > 0) 
                && (!string.IsNullOrEmpty(cardId)))
            {
                hadsoldQty = bll.GetSoldQty(plan.card_limit, plan.plan_no, cardId, curSale.item_no);
                Add_Qty_Money -= hadsoldQty;
                if (Add_Qty_Money < minQty)
                {
                    minQty = Add_Qty_Money;
                }
            }
            // Type 6 does not cap quantity: it only blocks the plan (minQty -1) once the card has
            // used the whole limit, e.g. limit 2 with 2 sold; otherwise minQty stays 999.
            if ((plan.card_limit == "6")
                && (Add_Qty_Money > 0) 
                && (!string.IsNullOrEmpty(cardId)))
            {
                hadsoldQty = bll.GetSoldQty(plan.card_limit, plan.plan_no, cardId, curSale.item_no);
                if (hadsoldQty + 1 > Add_Qty_Money)
                {
                    minQty = -1m;
                }
            }
            // Type 7 does not require a card; when its remaining quota is used up, lines of this
            // item already on ps/pm pricing are taken off the promotion before the method returns
            // false.
            if ((plan.card_limit == "7")
                && (Add_Qty_Money > 0m))
            {
                hadsoldQty = bll.GetSoldQty(plan.card_limit, plan.plan_no, cardId, curSale.item_no);
                Add_Qty_Money -= hadsoldQty;
                if (Add_Qty_Money < minQty)
                {
                    minQty = Add_Qty_Money;
                }
                if (minQty <= 0m)
                {
                    foreach (t_rm_saleflow sale in listSaleFlow)
                    {
                        // Skips sell_way C lines and takes sell_way B lines only when PosReturnTj
                        // is set.
                        if (!(sale.sell_way == "C") 
                            && ((!(sale.sell_way == "B")
                            || this.spCont.SParam.PosReturnTj)
                            && sale.item_no.ToUpper().Equals(curSale.item_no.ToUpper())))
                        {
                            if ((sale.spec_flag != null)
                                && ((sale.spec_flag.ToLower() == "ps")
                                || (sale.spec_flag.ToLower() == "pm")))
                            {
                                // A line with a member price distinct from source_price falls back
                                // to it and is marked pv; otherwise ResetSaleflow restores it.
                                if ((sale.source_vip_price > 0m)
                                    && (sale.source_vip_price != sale.source_price))
                                {
                                    sale.spec_flag = "pv";
                                    sale.sale_price = sale.source_vip_price;
                                    sale.sale_money = sale.sale_price * sale.sale_qnty;
                                    sale.plan_no = string.Empty;
                                    continue;
                                }
                                PromotionHelper.ResetSaleflow(sale, true);
                            }
                        }
                    }
                }
            }

            if (minQty <= 0m)
            {
                return false;
            }
            foreach (t_rm_saleflow sale in listSaleFlow)
            {
                // Same item, promotion allowed on the line, not sell_way C, and sell_way B only
                // with PosReturnTj.
                if ((!(sale.promote_flag == "N") 
                    && !(sale.sell_way == "C")) 
                    && ((!(sale.sell_way == "B") 
                    || this.spCont.SParam.PosReturnTj)
                    && sale.item_no.ToUpper().Equals(curSale.item_no.ToUpper())))
                {
                    // A line larger than the remaining quota is split; after a split minQty is 0,
                    // so every later line lands here too and can only be taken off the promotion,
                    // giving at most one split per call.
                    if (sale.sale_qnty > minQty)
                    {
                        // Price test: the plan must beat the current price, or for sxposflag10 be
                        // no higher than a price still equal to source_price, or with a card equal
                        // a member price that differs from source_price, or for estore10 replace a
                        // pv line with IsSpecNoDis 1 and sale_way 0.
                        if (((plan.Result_Price < sale.sale_price) 
                            || ((this.spCont.SParam.ProductId.ToLower() == "sxposflag10") 
                            && (plan.Result_Price <= sale.sale_price) && (sale.source_price == sale.sale_price))
                            || (((!string.IsNullOrEmpty(cardId) && (plan.Result_Price == sale.sale_price)) && (plan.Result_Price == sale.vip_price)) && (sale.source_price != sale.sale_price)) 
                            || (((this.spCont.SParam.ProductId.ToLower() == "estore10" && (sale.spec_flag == "pv")) && (sale.IsSpecNoDis == "1")) && (sale.sale_way == "0")))
                            && (minQty > 0m))
                        {
                            // The clone gets flow_id 0 and the excess units while the original
                            // keeps minQty at the plan price. Example: quota 2 and a line of 5 at
                            // 10 with plan price 8 give 2 at 8 and a new line of 3.
                            leftSale1 = sale.Clone() as t_rm_saleflow;
                            leftSale1.flow_id = 0m;
                            leftSale1.sale_qnty = sale.sale_qnty - minQty;
                            sale.sale_qnty = minQty;
                            PromotionHelper.SetResultToSaleflow(sale, plan.Result_Price, plan.plan_no, 2);
                            sale.spec_flag = plan.rule_no.ToLower();
                            sale.dec_rate = plan.dec_rate;
                            minQty = 0m;
                            // The excess goes back to member price when one exists, else
                            // ResetSaleflow restores it.
                            if (leftSale1.source_vip_price > 0m)
                            {
                                leftSale1.spec_flag = "pv";
                                leftSale1.sale_price = leftSale1.source_vip_price;
                                leftSale1.sale_money = leftSale1.sale_price * leftSale1.sale_qnty;
                                leftSale1.plan_no = string.Empty;
                            }
                            else
                            {
                                PromotionHelper.ResetSaleflow(leftSale1, true);
                            }
                        }
                        else if (((sale.spec_flag != null) 
                            && ((sale.spec_flag.ToLower() == "ps")
                            || (sale.spec_flag.ToLower() == "pm"))) 
                            && (minQty > 0m))
                        {
                            leftSale1 = sale.Clone() as t_rm_saleflow;
                            leftSale1.flow_id = 0m;
                            leftSale1.sale_qnty = sale.sale_qnty - minQty;
                            sale.sale_qnty = minQty;
                            PromotionHelper.SetResultToSaleflow(sale, plan.Result_Price, plan.plan_no, 2);
                            sale.spec_flag = plan.rule_no.ToLower();
                            sale.dec_rate = plan.dec_rate;
                            if (string.IsNullOrEmpty(leftSale1.plan_no) || (leftSale1.plan_no == plan.plan_no))
                            {
                                if (leftSale1.source_vip_price > 0m)
                                {
                                    leftSale1.spec_flag = "pv";
                                    leftSale1.sale_price = leftSale1.source_vip_price;
                                    leftSale1.sale_money = leftSale1.sale_price * leftSale1.sale_qnty;
                                    leftSale1.plan_no = string.Empty;
                                }
                                else
                                {
                                    PromotionHelper.ResetSaleflow(leftSale1, true);
                                }
                            }
                            minQty = 0m;
                        }
                        else if (((((sale.spec_flag != null) 
                            && ((sale.spec_flag.ToLower() == "ps")
                            || (sale.spec_flag.ToLower() == "pm"))) 
                            && (minQty <= 0m)) 
                            && ((string.IsNullOrEmpty(sale.plan_no) || (sale.plan_no == plan.plan_no)))))
                        {
                            if (sale.source_vip_price > 0m)
                            {
                                sale.spec_flag = "pv";
                                sale.sale_price = sale.source_vip_price;
                                sale.sale_money = sale.sale_price * sale.sale_qnty;
                                sale.plan_no = string.Empty;
                            }
                            else
                            {
                                PromotionHelper.ResetSaleflow(sale, true);
                            }
                        }
                    }
                    else if (this.spCont.SParam.ProductId.ToLower() == "sxposflag10")
                    {
                        if ((sale.spec_flag != null) 
                            && ((sale.spec_flag.ToLower() == "ps")
                            || (sale.spec_flag.ToLower() == "pm"))
                            && (sale.plan_no == plan.plan_no))
                        {
                            minQty -= sale.sale_qnty;
                            continue;
                        }
                        if (plan.Result_Price <= sale.sale_price)
                        {
                            PromotionHelper.SetResultToSaleflow(sale, plan.Result_Price, plan.plan_no, 2);
                            sale.spec_flag = plan.rule_no.ToLower();
                            sale.dec_rate = plan.dec_rate;
                            minQty -= sale.sale_qnty;
                        }
                    }
                    else if ((plan.Result_Price < sale.sale_price) 
                        || ((!string.IsNullOrEmpty(cardId) 
                        && (plan.Result_Price == sale.sale_price))
                        && (plan.Result_Price == sale.vip_price)
                        && (sale.source_price != sale.sale_price) 
                        || ((this.spCont.SParam.ProductId.ToLower() == "estore10") 
                        && (sale.spec_flag == "pv") 
                        && sale.IsSpecNoDis == "1" 
                        && (sale.sale_way == "0"))))
                    {
                        PromotionHelper.SetResultToSaleflow(sale, plan.Result_Price, plan.plan_no, 2);
                        sale.spec_flag = plan.rule_no.ToLower();
                        sale.dec_rate = plan.dec_rate;
                        minQty -= sale.sale_qnty;
                    }
                    else if ((sale.spec_flag != null) 
                        && ((((sale.spec_flag.ToLower() == "ps")
                        || (sale.spec_flag.ToLower() == "pm"))
                        && (sale.plan_no == plan.plan_no))))
                    {
                        minQty -= sale.sale_qnty;
                    }
                }
            }
            // The remainder is added only after the foreach, since adding to listSaleFlow while
            // enumerating it would throw; ResetSaleflow with false runs on it first.
            if (leftSale1 != null)
            {
                PromotionHelper.ResetSaleflow(leftSale1, false);
                listSaleFlow.Add(leftSale1);
            }

            return true;
        }
    }
}
