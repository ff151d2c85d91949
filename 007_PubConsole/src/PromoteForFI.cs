/*
 * Applies a gift promotion to a sale. The cashier picks gifts, the gifts become gift sale lines
 * priced so that together they cost the plan's add-on amount, and the purchase lines that reach
 * the plan's buy threshold are tagged. The pick comes from the FrmSend dialog or from
 * BLL.PromoteSelGift, depending on spCont.SParam.is_PopSel. On a self-service POS, matching lines
 * already in the sale are turned into gift lines in place; otherwise new gift lines are built
 * through ItemBll and appended. Both paths then move any rounding residue onto one gift line and
 * stamp master.plan_no on qualifying purchase lines, changing listSaleFlow and its rows directly.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace PubConsole
{
    public class PromoteForFI
    {
        /// <summary>
        /// Shared context. Its SParam flags (is_PopSel, is_SelfPos, IsPromotionSourceCx,
        /// UseEqualForPP) decide which branch each step takes.
        /// </summary>
        private SpContext spCont = SpContext.GetMcContext();
        /// <summary>
        /// Every path ends at the single return true, so the effect shows only in the changed rows
        /// and added lines of listSaleFlow. If nothing is selected, or the dialog is not closed
        /// with OK, IsSel stays false and the sale is left unchanged.
        /// </summary>
        public bool ExecResultFI(List<t_rm_saleflow> listSaleFlow, t_rm_plan_master master, bool IsNotPosCxMaMultiple,bool IsNonStockSale, decimal gift_num)
        {
            int iMultiple = 1;
            decimal SelQty = 0;
            // sel_FI_Multiple scales the add-on amount. It stays 1 unless the selector returns
            // another multiple.
            decimal sel_FI_Multiple = 1;
            decimal SumAdd = 0;
            // MaxGiftCount stays 0, meaning no cap on matched gifts, unless the PromoteSelGift
            // path supplies a value.
            decimal MaxGiftCount = 0;
            master.Multiple_Flag.Equals("1");
            List<PromoteGift> lstSelGift = new List<PromoteGift>();
            // lstSelGiftzz is filled only on the PromoteSelGift path. When the popup dialog is
            // used, the self-service loop below has nothing to convert.
            List<PromoteGift> lstSelGiftzz = new List<PromoteGift>();

            bool IsSel = false;
            // Popup path. Quantity, multiple and gift list are taken from the dialog only when it
            // returns DialogResult.OK.
            if (spCont.SParam.is_PopSel)//单数量
            {
                FrmSend frmPromSendPop = new FrmSend(master, iMultiple, IsNotPosCxMaMultiple, gift_num);
                var dialogResult = frmPromSendPop.ShowDialog();
                if (dialogResult == DialogResult.OK)
                {
                    SelQty = frmPromSendPop.ItemQty;
                    sel_FI_Multiple = frmPromSendPop.ItemMultiple;
                    lstSelGift = frmPromSendPop.LstPromoteGift;
                    IsSel = true;
                }

            }
            else//多数量
            {
                // Non-popup path. PromoteSelGift also supplies MaxGiftCount and the separate
                // LstPromoteGiftZZ list that the self-service branch works from.
                var promSelGift = new BLL.PromoteSelGift(master, iMultiple, IsNotPosCxMaMultiple, gift_num);
                if (promSelGift.isSelect)
                {
                    SelQty = promSelGift.ItemQty;
                    sel_FI_Multiple = promSelGift.ItemMultiple;
                    MaxGiftCount = promSelGift.MaxGiftCount;
                    lstSelGift = promSelGift.LstPromoteGift;
                    lstSelGiftzz = promSelGift.LstPromoteGiftZZ;
                    IsSel = true;
                }
            }
            // Self-service branch. Gifts are not fetched as new items; they are matched against
            // non-gift lines already in listSaleFlow that have the same item_no.
            if (IsSel & spCont.SParam.is_SelfPos) //买满赠
            {
                // Created once for the branch and used only to build the lines split off when a
                // matching line holds more than the gift quantity.
                var itemBll = new ItemBll(PromotionHelper.IsItemQLocal, PromotionHelper.IsShowColorSize);
                decimal iNum = 0;
                bool IsMul = false;

                List<t_rm_saleflow> addsaleflow = new List<t_rm_saleflow>();

                listSaleFlow.OrderByDescending(a => a.sale_price);

                decimal GiftsaleQty = 0;


                // Each entry consumes up to its Gift_Qty from matching lines. iNum counts the
                // entries that matched at least one line, and once it reaches a positive
                // MaxGiftCount the remaining entries are skipped.
                foreach (var item in lstSelGiftzz)
                {
                    if (MaxGiftCount > 0)
                    {
                        if (iNum >= MaxGiftCount) //如果达到最大赠品数，则不送赠品
                        {
                            continue;
                        }
                    }
                    decimal gift_qty = item.Gift_Qty;

                    bool isma = false;
                    if (gift_qty > 0)
                    {
                        foreach (var sf in listSaleFlow)
                        {

                            if (sf.is_sale_gift == false)
                            {
                                if (item.Item_No == sf.item_no)
                                {
                                    if (gift_qty > 0)
                                    {
                                        isma = true;
                                        decimal check_qty = gift_qty;
                                        // Example with Gift_Qty 2. A matching line of 5 gives
                                        // check_qty 2 and gift_qty -3, so the line is cut to 2 and
                                        // a line of 3 is split off below. A matching line of 1
                                        // leaves gift_qty at 1, so the line stays at 1 and the
                                        // search moves on to the next matching line.
                                        gift_qty = gift_qty - sf.sale_qnty;
                                        if (gift_qty <= 0)
                                        {
                                            sf.sale_qnty = check_qty;
                                        }
                                        // GiftsaleQty totals the quantity now marked as gift,
                                        // after any trim. It is the divisor for the per-unit price
                                        // below.
                                        GiftsaleQty = GiftsaleQty + sf.sale_qnty;

                                        // sell_way becomes C when the plan's add-on amount is 0
                                        // and A otherwise. The line also takes the chosen barcode,
                                        // color and size and is tagged with this plan and its
                                        // lower-case rule_no.
                                        sf.sell_way = master.Add_Qty_Money == 0 ? "C" : "A";
                                        sf.item_barcode = item.Item_barcode;
                                        sf.color_code = item.Color_code;
                                        sf.size_code = item.Size_code;
                                        sf.is_sale_gift = true;
                                        sf.plan_no = master.plan_no;
                                        sf.spec_flag = master.rule_no.ToLower();
                                        if (gift_qty < 0)//另外个数增加行次
                                        {
                                            decimal ret_qty = Math.Abs(gift_qty);
                                            // The excess is rebuilt as its own line at the
                                            // original line's sale_price, with money rounded half
                                            // away from zero to 2 places. It waits in addsaleflow
                                            // because listSaleFlow is being enumerated and cannot
                                            // be added to inside the loop.
                                            t_rm_saleflow addsmk = itemBll.GetItemInfo(master.branch_no, sf.item_no, ret_qty, false, listSaleFlow);
                                            if (addsmk != null)
                                            {
                                                addsmk.sale_price = sf.sale_price;
                                                addsmk.sale_money = Math.Round(addsmk.sale_price * addsmk.sale_qnty, 2, MidpointRounding.AwayFromZero);
                                                addsaleflow.Add(addsmk);
                                            }
                                            // Setting gift_qty to 0 keeps this gift from consuming
                                            // any further matching lines.
                                            gift_qty = 0;
                                        }
                                    }


                                }


                            }
                        }
                    }

                    // 如果找到数量了的赠品
                    if (isma)
                    {
                        iNum = iNum + 1;
                    }



                }

                //循环原始赠品
                if (GiftsaleQty > 0)
                {

                    foreach (t_rm_saleflow item in listSaleFlow)
                    {
                        // The filter takes every gift line carrying this plan_no, including gift
                        // lines of this plan that were already in the list before this call.
                        if (item.plan_no == master.plan_no & item.is_sale_gift == true)
                        {
                            decimal gInmoney = 0;
                            // Per-unit price is the add-on amount over the total gift quantity,
                            // times the multiple; for example 10 over 4 units with multiple 1 is
                            // 2.5. If that exceeds the line's own sale_price, the price is capped
                            // there and IsMul is set, which skips the residue step below.
                            gInmoney = master.Add_Qty_Money / GiftsaleQty * sel_FI_Multiple;

                            if (gInmoney > item.sale_price)
                            {
                                gInmoney = item.sale_price;
                                IsMul = true;
                            }

                            PromotionHelper.SetResultToSaleflow(item, gInmoney, master.plan_no, 2);
                            item.spec_flag = master.rule_no.ToLower();
                            SumAdd = SumAdd + item.sale_money;

                        }
                    }


                }
                // Split-off lines join the sale only after the pricing loop, so they keep their
                // ordinary price and are not counted in SumAdd.
                if (addsaleflow != null && addsaleflow.Count > 0)
                {
                    listSaleFlow.AddRange(addsaleflow);
                }

                decimal xAddInMoney = master.Add_Qty_Money * sel_FI_Multiple;

                // xOver is the gap between the intended total (add-on amount times multiple) and
                // the actual sum of the gift lines. For example, if three units end up at 3.33
                // each, SumAdd is 9.99 and xOver is 0.01.
                decimal xOver = xAddInMoney - SumAdd;
                if (xOver != 0 && IsMul == false)
                {
                    // The whole residue goes onto the first gift line of this plan whose item is
                    // in lstSelGiftzz. Its price and pref_amt are recomputed from the new money,
                    // and both loops stop once xOver is 0.
                    foreach (t_rm_saleflow item in listSaleFlow)
                    {
                        if (item.is_sale_gift == true)
                        {
                            foreach (PromoteGift item2 in lstSelGiftzz)
                            {
                                if (item.item_no == item2.Item_No && master.plan_no == item.plan_no)
                                {
                                    item.sale_money = item.sale_money + xOver;
                                    item.sale_price = item.sale_money / item.sale_qnty;
                                    // pref_amt is the discount against source_price over the
                                    // line's whole quantity.
                                    item.pref_amt = item.sale_qnty * (item.source_price - item.sale_price);
                                    xOver = 0;
                                    break;
                                }
                            }
                            if (xOver == 0)
                            {
                                break;
                            }
                        }
                    }
                }


                decimal sumBuy = 0;
                List<t_rm_saleflow> xbuyflow = new List<t_rm_saleflow>();
                foreach (t_rm_saleflow item in listSaleFlow)
                {
                    if (string.IsNullOrEmpty(item.plan_no) && item.promote_plan.Contains(master.plan_no))
                    {
                        xbuyflow.Add(item);
                        sumBuy = sumBuy + item.sale_money;
                        if (sumBuy >= master.Buy_Qty_Money)
                        {
                            foreach (t_rm_saleflow item2 in xbuyflow)
                            {
                                item2.plan_no = master.plan_no;
                                item2.not_acct = (master.notacc_flag == "1" ? true : false);
                            }
                            xbuyflow.Clear();
                            if (master.Multiple_Flag != "1")
                            {
                                break;
                            }
                            else
                            {
                                sumBuy = sumBuy - master.Buy_Qty_Money;
                            }
                        }
                    }
                }
            }
            else if (IsSel)
            {
                foreach (PromoteGift item in lstSelGift)
                {
                    ItemBll itemBll = new ItemBll(PromotionHelper.IsItemQLocal, PromotionHelper.IsShowColorSize);
                    decimal intSaleQty = 0;

                    foreach (t_rm_saleflow item2 in listSaleFlow)
                    {
                        if (string.IsNullOrEmpty(item2.item_barcode))
                        {
                            if (item2.item_no == item.Item_No)
                            {
                                intSaleQty = intSaleQty + item2.sale_qnty;
                            }
                        }
                        else
                        {
                            if ((item2.item_no == item.Item_No) && (SISString.TryStr(item2.item_barcode) == SISString.TryStr(item.Item_barcode)))
                            {
                                intSaleQty = intSaleQty + item2.sale_qnty;
                            }
                        }
                    }

                    //换购部重新计算各行金额 
                    if ((master.pub_flag && (spCont.SParam.IsPromotionSourceCx) || (!master.pub_flag && master.orgi_compute)))
                    {

                        List<t_rm_saleflow> exc = null;
                        if (master.range_flag.ToUpper().Trim() == "A")
                        {
                            exc = listSaleFlow;
                        }
                        else if (master.range_flag.ToUpper().Trim() == "C")
                        {
                            exc = new List<t_rm_saleflow>();
                            foreach (t_rm_saleflow item1 in listSaleFlow)
                            {
                                if (
                                    item1.sell_way != "C"
                                    && item1.is_sale_gift == false && PromotionHelper.IsExists(item1.item_clsno, master.Buy_Item, false)
                                    )
                                {
                                    exc.Add(item1);
                                }
                            }
                        }
                        else if (master.range_flag.ToUpper().Trim() == "B")
                        {
                            exc = new List<t_rm_saleflow>();
                            foreach (t_rm_saleflow item1 in listSaleFlow)
                            {
                                if (item1.sell_way != "C"
                                    && item1.is_sale_gift == false && PromotionHelper.IsExists(item1.item_brand, master.Buy_Item, spCont.SParam.UseEqualForPP)
                                    )
                                {
                                    exc.Add(item1);
                                }
                            }
                        }
                        else if (master.range_flag.ToUpper().Trim() == "I")
                        {
                            exc = new List<t_rm_saleflow>();
                            foreach (t_rm_saleflow item1 in listSaleFlow)
                            {

                                if (item1.sell_way != "C"
                                    && item1.is_sale_gift == false && item1.item_no.ToUpper().Equals(master.Buy_Item.ToUpper())
                                    )
                                {
                                    exc.Add(item1);
                                }
                            }
                        }
                        else if (master.range_flag.ToUpper().Trim() == "M")
                        {
                            exc = new List<t_rm_saleflow>();


                            if (master.cross_flag == "1")
                            {
                                foreach (t_rm_saleflow item1 in listSaleFlow)
                                {
                                    if (
                                        PromotionHelper.IsExistsForCrossCB(master.DtMixRange, item1.item_clsno, item1.item_brand, spCont.SParam.UseEqualForPP)
                                       )
                                    {
                                        exc.Add(item1);
                                    }
                                }
                            }
                            else
                            {
                                foreach (t_rm_saleflow item1 in listSaleFlow)
                                {
                                    if (
                                       PromotionHelper.IsExists(master.DtMixRange, item1.item_clsno, item1.item_brand, spCont.SParam.UseEqualForPP)
                                       )
                                    {
                                        exc.Add(item1);
                                    }
                                }
                            }
                        }


                        // Any other range_flag leaves exc null, so nothing is repriced. Gift lines
                        // and sell_way C lines are dropped here too, which matters for A and M,
                        // whose lists were built without that filter.
                        if (exc != null)
                        {
                            foreach (t_rm_saleflow item1 in exc)
                            {
                                if (
                                    item1.sell_way != "C"
                                    && item1.is_sale_gift == false
                                    )
                                {
                                    PromotionHelper.SetResultToSaleflow(item1, item1.source_price, master.plan_no, 2);
                                }

                            }
                        }
                    }
                    //换购部重新计算各行金额 END

                    t_rm_saleflow itemSaleFlow = itemBll.GetItemInfo(master.branch_no, item.Item_No, item.Gift_Qty, false,
                                                                     listSaleFlow);

                    // When ItemBll returns null for a gift, no line is added and nothing is added
                    // to SumAdd for it.
                    if (itemSaleFlow != null)
                    {
                        itemSaleFlow.sell_way = master.Add_Qty_Money == 0 ? "C" : "A";
                        itemSaleFlow.sale_qnty = item.Gift_Qty; 
                        itemSaleFlow.item_barcode = item.Item_barcode;
                        itemSaleFlow.color_code = item.Color_code;
                        itemSaleFlow.size_code = item.Size_code;
                        itemSaleFlow.is_sale_gift = true;
                        decimal itemunit = 0;
                        // Each unit costs Add_Qty_Money / SelQty times the multiple, where SelQty
                        // is the total quantity from the selector; for example 15 over 3 units is
                        // 5 each. SumAdd collects the resulting line money for the residue step.
                        itemunit = master.Add_Qty_Money / SelQty * sel_FI_Multiple;

                        PromotionHelper.SetResultToSaleflow(itemSaleFlow, itemunit, master.plan_no, 2);
                        itemSaleFlow.spec_flag = master.rule_no.ToLower();
                        SumAdd = SumAdd + itemSaleFlow.sale_money;
                        listSaleFlow.Add(itemSaleFlow);
                    }
                }


                decimal xAddInMoney = master.Add_Qty_Money * sel_FI_Multiple;

                decimal xOver = xAddInMoney - SumAdd;
                // Same residue step as the self-service branch, except that it matches against
                // lstSelGift and has no IsMul guard.
                if (xOver != 0)
                {
                    foreach (t_rm_saleflow item in listSaleFlow)
                    {
                        if (item.is_sale_gift == true)
                        {
                            foreach (PromoteGift item2 in lstSelGift)
                            {
                                if (item.item_no == item2.Item_No && master.plan_no == item.plan_no)
                                {
                                    item.sale_money = item.sale_money + xOver;
                                    item.sale_price = item.sale_money / item.sale_qnty;
                                    item.pref_amt = item.sale_qnty * (item.source_price - item.sale_price);
                                    xOver = 0;
                                    break;
                                }
                            }
                            if (xOver == 0)
                            {
                                break;
                            }
                        }
                    }
                }


                // Same threshold tagging of purchase lines as in the self-service branch.
                decimal sumBuy = 0;
                List<t_rm_saleflow> xbuyflow = new List<t_rm_saleflow>();
                foreach (t_rm_saleflow item in listSaleFlow)
                {
                    if (string.IsNullOrEmpty(item.plan_no) && item.promote_plan.Contains(master.plan_no))
                    {
                        xbuyflow.Add(item);
                        sumBuy = sumBuy + item.sale_money;
                        if (sumBuy >= master.Buy_Qty_Money)
                        {
                            foreach (t_rm_saleflow item2 in xbuyflow)
                            {
                                item2.plan_no = master.plan_no;
                                item2.not_acct = (master.notacc_flag == "1" ? true : false);
                            }
                            xbuyflow.Clear();
                            if (master.Multiple_Flag != "1")
                            {
                                break;
                            }
                            else
                            {
                                sumBuy = sumBuy - master.Buy_Qty_Money;
                            }
                        }
                    }
                }
            }

            // Callers cannot tell from this value whether any gift was applied.
            return true;
        }

    }
}
