/*
 * Applies a threshold gift promotion. When the qualifying amount reaches Buy_Qty_Money, the plan's
 * gift list is scaled by how many times the threshold is met and recorded in a sale line's
 * Gift_Msg. Separately, each processed line is reset to source price under the source-price
 * settings, and the lines listing this plan are tagged with plan_no. The base amount is
 * master.SourceAmt or master.SaleAmt, depending on those same settings.
 */
using System;

using System.Collections.Generic;

using PubConsole;

namespace PubConsole
{
    public class PromoteForFL
    {
        private SpContext spCont = SpContext.GetMcContext();      
        public bool ExecResultFL(List<t_rm_saleflow> listSaleFlow, t_rm_plan_master master)
        {
            int MultipleTiems = 0;
            decimal sale_money = 0;


            // Source-price condition. A public plan uses it only when IsPromotionSourceCx is on
            // and ExtGiftPromotionDis is off; a non-public plan follows orgi_compute.
            if ((master.pub_flag && (spCont.SParam.IsPromotionSourceCx && !spCont.SParam.ExtGiftPromotionDis) || (!master.pub_flag && master.orgi_compute)))
            {
                sale_money = master.SourceAmt;
            }
            else
            {
                sale_money = master.SaleAmt;
            }
            if (sale_money >= master.Buy_Qty_Money)
            {
                if (master.Multiple_Flag == "1")
                {
                    // Times earned is the whole number of thresholds in the amount; for example
                    // 250 against 100 gives 2. Without Multiple_Flag 1 it is 1, and below the
                    // threshold it stays 0, so no gifts are recorded.
                    MultipleTiems = (int)(sale_money / master.Buy_Qty_Money);
                }
                else
                {
                    MultipleTiems = 1;
                }
            }
            decimal xOverInmoney = 0;
            List<t_rm_saleflow> ex = new List<t_rm_saleflow>();
            foreach (t_rm_saleflow item in listSaleFlow)
            {
                if (item.sell_way != "C")
                {   //数据表中活动类型都以小写保存（H/O...）
                    // For two specific ProductId values, an FL plan skips sell_way B lines whose
                    // allow_flag is 0: they are neither repriced nor tagged.
                    if (((spCont.SParam.ProductId.ToLower() == "hbfsv10" || spCont.SParam.ProductId == "56")) && (master.rule_no == "FL") && item.sell_way == "B" && item.allow_flag == "0")
                    {
                        //不允许换购的FL单品 不作FL与MR/MU/MS/MM之间的优先判断
                    }
                    else
                    {
                        //赠送的FL
                        decimal sale_price = 0;
                        if ((master.pub_flag && (spCont.SParam.IsPromotionSourceCx && !spCont.SParam.ExtGiftPromotionDis) || (!master.pub_flag && master.orgi_compute)))
                        {
                            sale_price = item.source_price;
                            item.giftcert_no = string.Empty;//原价warning
                            // Reprices the line at source_price and passes an empty plan number;
                            // tagging with this plan happens in the steps below.
                            PromotionHelper.SetResultToSaleflow(item, sale_price, string.Empty, 2);
                        }
                        else
                        {
                            sale_price = item.sale_price;
                        }
                        if (master.Multiple_Flag != "1")
                        {
                            if (item.promote_plan.Contains(master.plan_no))
                            {
                                ex.Add(item);
                                xOverInmoney = xOverInmoney + item.sale_money;
                                // Single-use mode. Lines are gathered until their sale_money
                                // reaches the threshold, and those without a plan get this plan.
                                // The break then ends the whole line loop, so later lines are not
                                // reset to source price either.
                                if (xOverInmoney >= master.Buy_Qty_Money)
                                {
                                    foreach (t_rm_saleflow item2 in ex)
                                    {
                                        if (string.IsNullOrEmpty(item2.plan_no))
                                        {
                                            item2.plan_no = master.plan_no;
                                            item2.spec_flag = master.rule_no.ToLower();
                                            item2.not_acct = (master.notacc_flag == "1" ? true : false);
                                        }
                                    }
                                    ex.Clear();
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // Multiple mode tags every untagged line that lists this plan,
                            // whatever the running total.
                            if (string.IsNullOrEmpty(item.plan_no) && item.promote_plan.Contains(master.plan_no))
                            {
                                item.plan_no = master.plan_no;
                                item.spec_flag = master.rule_no.ToLower();
                                item.not_acct = (master.notacc_flag == "1" ? true : false);
                            }
                        }

                    }
                }
            }
            if (MultipleTiems > 0)
            {
                //判断是否是多数量情形:积分是转换后结果
                master.Result_Item_Qty = 0;
                foreach (t_rm_plan_gift item in master.GiftList)
                {
                    item.plan_no = master.plan_no;
                    item.no_paywaylist = master.no_paywaylist;
                    if (item.Qty == 0)
                    {
                        item.Qty = 1;
                    }
                    // Quantities in master.GiftList are scaled in place, with 0 counted as 1; for
                    // example Qty 2 earned 3 times becomes 6. A second call on the same master
                    // scales them again.
                    item.Qty = item.Qty * MultipleTiems;
                    master.Result_Item_Qty = master.Result_Item_Qty + item.Qty;
                    // Each gift is appended as plan,row,range,qty,RulePara| to the first sale line
                    // whose Gift_Msg stays within 1000 characters. If no line has room, the record
                    // is not stored.
                    string x = string.Format("{0},{1},{2},{3},{4}|", master.plan_no, master.row_id, master.range_flag, item.Qty, item.RulePara);
                    foreach (t_rm_saleflow item2 in listSaleFlow)
                    {
                        if ((item2.Gift_Msg + x).Length <= 1000)
                        {
                            item2.Gift_Msg += x;
                            break;
                        }
                    }
                }
            }

            return true;
        }
    }
}
