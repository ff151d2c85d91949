/*
 * Works out an FV promotion for one plan against the sale lines. It first picks the base total:
 * the source amount or the sale amount, depending on the plan and system flags. From that total it
 * derives how many times the plan applies. Next it prices each sale line and stamps plan_no on the
 * lines the plan consumes. Last, it scales each entry in master.SaveList by that multiple and
 * fills its send_amt. The sale lines, the save entries and master.Result_Item_Qty are all changed
 * in place, and the method returns true on every path.
 */
using System.Collections.Generic;
using System.Linq;
using System;
namespace PubConsole
{

    public class PromoteForFV
    {
        private SpContext spCont = SpContext.GetMcContext();
        /// <summary>
        /// 选择赠送类促销优惠方式
        /// </summary>
        /// <returns></returns>
        public bool ExecResultFV(List<t_rm_saleflow> listSaleFlow, t_rm_plan_master master)
        {
            int planTimes = 0;
            decimal totalMoney = 0;
            // && binds tighter than ||. A published plan uses the source amount only with
            // IsPromotionSourceCx set and ExtGiftPromotionDis clear. An unpublished plan uses it
            // when orgi_compute or orgi_cond is set.
            if (master.pub_flag && spCont.SParam.IsPromotionSourceCx && !spCont.SParam.ExtGiftPromotionDis ||
                !master.pub_flag && (master.orgi_compute || master.orgi_cond))
            {
                totalMoney = master.SourceAmt;
            }
            else
            {
                totalMoney = master.SaleAmt;
            }

            if (totalMoney >= master.Buy_Qty_Money)
            {

                // master.Multiple_Flag  是否多倍累计，多倍累加方式  1：累加
                if (master.Multiple_Flag == "1")
                {
                    // The decimal quotient is truncated by the int cast. For example, a total of
                    // 250 against a threshold of 100 gives planTimes 2.
                    planTimes = (int)(totalMoney / master.Buy_Qty_Money);
                }
                else
                {
                    planTimes = 1;
                }
            }
            else
            {
                // Under the threshold, planTimes is still set to 1, so the save entries below are
                // filled either way.
                planTimes = 1;
            }


            #region 计算方案倍数
           
            decimal buyTotalQty_Money = 0;
            List<t_rm_saleflow> lstOneTimePlan = new List<t_rm_saleflow>();
            foreach (t_rm_saleflow saleItem in listSaleFlow)
            {
                decimal pubMoney;
                // Unlike the total above, the per-line price checks only orgi_compute, not
                // orgi_cond. When the source price is used, giftcert_no is also cleared.
                if (master.pub_flag && spCont.SParam.IsPromotionSourceCx && !spCont.SParam.ExtGiftPromotionDis ||
                !master.pub_flag && master.orgi_compute)
                {
                    pubMoney = saleItem.source_price;
                    saleItem.giftcert_no = string.Empty;
                }
                else
                {
                    pubMoney = saleItem.sale_price;
                }
                PromotionHelper.SetResultToSaleflow(saleItem, pubMoney, string.Empty, 2);
                // 单倍促销时，当计算金额＞设置的购买满金额时，只取设置的购买满金额
                if (master.Multiple_Flag != "1")
                {
                    // Untagged lines whose promote_plan contains this plan are collected in order,
                    // adding up sale_money. Once the sum reaches Buy_Qty_Money, those lines are
                    // tagged and the loop stops. For example, with a threshold of 100, lines of 60
                    // and 50 are both tagged at the second line. Later lines are not priced by
                    // SetResultToSaleflow at all. If the sum never reaches the threshold, no line
                    // is tagged.
                    if (string.IsNullOrEmpty(saleItem.plan_no)
                    && saleItem.promote_plan.Contains(master.plan_no))
                    {
                        lstOneTimePlan.Add(saleItem);
                        buyTotalQty_Money += saleItem.sale_money;
                        if (buyTotalQty_Money >= master.Buy_Qty_Money)
                        {
                            // 不管能构成几次方案或达到方案要求的金额+数量的倍数, 最多认为只构成了一次方案
                            // 设置方案号和活动号
                            foreach (t_rm_saleflow item in lstOneTimePlan)
                            {
                                item.plan_no = master.plan_no;
                                item.not_acct = (master.notacc_flag == "1");
                            }
                            lstOneTimePlan.Clear();
                            break;
                        }
                    }
                }
                else
                {
                    // In multiple mode, every eligible untagged line is tagged, with no running
                    // total.
                    if (string.IsNullOrEmpty(saleItem.plan_no) && saleItem.promote_plan.Contains(master.plan_no))
                    {
                        saleItem.plan_no = master.plan_no;
                    }
                }
            }
            #endregion
            if (planTimes > 0)
            {
                master.Result_Item_Qty = 0;
                foreach (t_rm_plan_save saveItem in master.SaveList)
                {
                    // A zero quantity counts as 1. A type "0" entry is then multiplied by
                    // planTimes; for example, Qty 2 with planTimes 3 gives 6. Any other type is
                    // fixed at 1.
                    if (saveItem.Qty == 0)
                        saveItem.Qty = 1;
                    if (saveItem.Type == "0")
                    {
                        saveItem.Qty = saveItem.Qty * planTimes;            // 计算实际的数量
                    }
                    else
                    {
                        saveItem.Qty = 1;
                    }
                    master.Result_Item_Qty += saveItem.Qty;

                    saveItem.plan_no = master.plan_no;
                    saveItem.totalMoney = totalMoney;                   // 保存参与优惠的总金额，用于优惠按比例分摊
                    saveItem.no_paywaylist = master.no_paywaylist;    // 排除付款方式
                    if (saveItem.Type == "0")
                    {
                        // For a fixed-value entry, 6 units at Value 5 gives send_amt 30.
                        saveItem.send_amt = saveItem.Qty * saveItem.Value;
                    }
                    else
                    {
                        // For any other type, the amount is a share of the base total. For
                        // example, 250 × 0.1 × 1 gives 25.00, rounded to two places with midpoints
                        // away from zero.
                        saveItem.send_amt = totalMoney * saveItem.Value * saveItem.Qty;
                        saveItem.send_amt = System.Math.Round(saveItem.send_amt, 2, MidpointRounding.AwayFromZero);
                    }
                }
            }
            return true;
        }
    }
}
