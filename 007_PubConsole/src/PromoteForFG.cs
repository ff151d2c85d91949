/*
 * Runs one combination, fixed-coupon or gift promotion plan against a sale. It first gets the
 * customer's gift choice, either from the FrmSend dialog when is_PopSel is set or from
 * PromoteSelGift otherwise. When is_SelfPos is set, it turns lines already in the sale into gift
 * lines and spreads the plan's add-on money over them. Otherwise it fetches new gift lines through
 * ItemBll, or, for a coupon-only plan, adds the money to the first line. Both paths then tag the
 * qualifying purchase lines with the plan number group by group. CheckPrice resets in-range lines
 * to their source price when the plan requires original-price computing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PubConsole.BLL;
using System.Linq;
using PubConsole.Common;

namespace PubConsole
{
    internal class PromoteForFG
    {
        SpContext spCont = SpContext.GetMcContext();

        /// <summary>
        /// 组合类/固定返券类/赠送礼品类(从一笔销售明细中取一件商品)
        /// </summary>
        /// <param name="listSaleFlow"></param>
        /// <param name="master"></param>
        /// <param name="IsNotPosCxMaMultiple"></param>
        /// <param name="IsNonStockSale"></param>
        /// <param name="gift_num"></param>
        /// <returns></returns>
        public bool ExecResultFG(List<t_rm_saleflow> listSaleFlow, t_rm_plan_master master, bool IsNotPosCxMaMultiple, bool IsNonStockSale, decimal gift_num)
        {
            // Passed to both selectors as the first entry position.
            int index = 1;
            // The multiples and quantities below keep these defaults when no selection is saved.
            decimal BuyItemQty = 1;
            decimal DisItemQty = 0;
            decimal BuyGiftQty = 1;
            decimal DisGiftQty = 0;
            decimal MaxGiftCount = 0;
            bool isSelSave = false;//选机后是否保存选择货号
            List<PromoteGift> LstPromoteGift = new List<PromoteGift>();
            //选机叠加的货号
            List<PromoteGift> LstPromoteGiftZZ = new List<PromoteGift>();
            // MQ and MA plans are refused before any selection is made, and this is the only path
            // that returns false.
            if (master.rule_no == "MQ" || master.rule_no == "MA")
            {
                MsgBox.Show("当前程序版本不支持MQ/MA方式的促销规则！");
                return false;
            }
            if (spCont.SParam.is_PopSel)
            {
                FrmSend frmSend = new FrmSend(master, index, IsNotPosCxMaMultiple, gift_num);
                //打开界面选赠品
                DialogResult dr = frmSend.ShowDialog();
                // Only an OK result from the dialog counts as a saved selection.
                isSelSave = dr == DialogResult.OK;
                if (isSelSave)
                {
                    LstPromoteGift = frmSend.LstPromoteGift;
                    BuyItemQty = frmSend.ItemMultiple;
                    BuyGiftQty = frmSend.GiftMultiple;
                    DisItemQty = frmSend.ItemQty;
                    DisGiftQty = frmSend.GiftQty;

                    // Appends one pipe-terminated record per plan gift to the first sale line:
                    // plan number, row id, range flag, quantity as an integer, and rule parameter.
                    // This needs listSaleFlow to be non-empty.
                    if (master.GiftList != null && master.GiftList.Count > 0)
                    {
                        t_rm_saleflow tempSal = listSaleFlow[0];
                        foreach (t_rm_plan_gift tg in master.GiftList)
                        {
                            tempSal.Gift_Msg += string.Format("{0},{1},{2},{3},{4}|", master.plan_no, master.row_id, master.range_flag, (int)tg.Qty, tg.RulePara);
                        }
                    }
                }
            }
            else
            {
                // Unlike the dialog path, this selector also supplies MaxGiftCount and
                // LstPromoteGiftZZ. On the dialog path those two keep 0 and an empty list.
                PromoteSelGift bll = new PromoteSelGift(master, index, IsNotPosCxMaMultiple, gift_num);
                isSelSave = bll.isSelect;
                if (isSelSave)
                {
                    LstPromoteGift = bll.LstPromoteGift;
                    BuyItemQty = bll.ItemMultiple;
                    BuyGiftQty = bll.GiftMultiple;
                    DisItemQty = bll.ItemQty;
                    DisGiftQty = bll.GiftQty;
                    MaxGiftCount = bll.MaxGiftCount;
                    LstPromoteGiftZZ = bll.LstPromoteGiftZZ;

                    if (master.GiftList != null && master.GiftList.Count > 0)
                    {
                        t_rm_saleflow tempSal = listSaleFlow[0];
                        foreach (t_rm_plan_gift tg in master.GiftList)
                        {
                            tempSal.Gift_Msg += string.Format("{0},{1},{2},{3},{4}|", master.plan_no, master.row_id, master.range_flag, (int)tg.Qty, tg.RulePara);
                        }
                    }
                }
            }
            // Self-owned POS: the gifts are taken from lines the cashier already rang up, not
            // added as new lines.
            if (isSelSave && spCont.SParam.is_SelfPos)
            {
                #region 自备POS(将促销金额进行再次分摊)

                decimal resultQty2 = 0;
                decimal SumMoney = 0;
                bool HasMan = false;

                // Qty is the larger of the item and gift multiples, and it scales the add-on money
                // below.
                decimal Qty = BuyItemQty;
                if (BuyGiftQty > BuyItemQty)
                {
                    Qty = BuyGiftQty;
                }

                List<t_rm_saleflow> tempSaleFlow = new List<t_rm_saleflow>();

                decimal qty = 0;
                foreach (PromoteGift pg in LstPromoteGiftZZ)
                {
                    // MaxGiftCount limits how many chosen gifts may be matched to sale lines; 0
                    // means no limit.
                    if (!(MaxGiftCount > 0 && resultQty2 >= MaxGiftCount))
                    {
                        ItemBll selItem = new ItemBll(PromotionHelper.IsItemQLocal, PromotionHelper.IsShowColorSize);

                        // qQty is how much of this gift is still to be taken from matching
                        // non-gift lines.
                        decimal qQty = pg.Gift_Qty;
                        bool isFind = false;
                        if (qQty != 0)
                        {
                            foreach (t_rm_saleflow saleflow in listSaleFlow)
                            {
                                if (!saleflow.is_sale_gift && pg.Item_No == saleflow.item_no && qQty > 0)
                                {
                                    isFind = true;

                                    // Example: a gift quantity of 3 against two lines of 2. The
                                    // first line leaves qQty at 1 and stays a 2-unit gift. The
                                    // second drives qQty to -1, so that line is cut to 1 unit and
                                    // a 1-unit remainder line is created below. Once qQty reaches
                                    // 0 or less, later lines are no longer matched.
                                    decimal qQty1 = qQty;
                                    qQty -= saleflow.sale_qnty;
                                    if (qQty <= 0)
                                    {
                                        saleflow.sale_qnty = qQty1;
                                    }

                                    // qty totals the gift units over all chosen gifts and divides
                                    // the add-on money below.
                                    qty += saleflow.sale_qnty;
                                    // sell_way becomes "C" when the plan charges no add-on money
                                    // and "A" otherwise.
                                    saleflow.sell_way = master.Add_Qty_Money == 0 ? "C" : "A";
                                    saleflow.item_barcode = pg.Item_barcode;
                                    saleflow.color_code = pg.Color_code;
                                    saleflow.size_code = pg.Size_code;
                                    saleflow.is_sale_gift = true;
                                    saleflow.plan_no = master.plan_no;
                                    saleflow.spec_flag = master.rule_no.ToLower();
                                    //增加货号，而不是仅仅改一个商品的兑换数量
                                    if (qQty < 0)
                                    {
                                        decimal qQty2 = Math.Abs(qQty);
                                        // The units split off become a new ordinary line at the
                                        // gift line's current price. They are only appended after
                                        // the pricing loop, so they are never treated as gifts.
                                        t_rm_saleflow sal = selItem.GetItemInfo(master.branch_no, saleflow.item_no, qQty2, false, listSaleFlow);
                                        if (sal != null)
                                        {
                                            sal.sale_price = saleflow.sale_price;
                                            sal.sale_money = Math.Round(sal.sale_price * sal.sale_qnty, 2, MidpointRounding.AwayFromZero);
                                            tempSaleFlow.Add(sal);
                                        }
                                        qQty = 0;
                                    }
                                }
                            }
                        }
                        if (isFind)
                        {
                            // Counts gifts matched, not units, for the MaxGiftCount limit.
                            resultQty2 = resultQty2 + 1;
                        }
                    }
                }

                if (qty > 0)
                {
                    foreach (t_rm_saleflow saleflow in listSaleFlow)
                    {
                        if (saleflow.plan_no == master.plan_no && saleflow.is_sale_gift)
                        {
                            decimal OrgMoney = 0;
                            // Unit price is Add_Qty_Money / qty * Qty. For example, add-on money
                            // of 10, Qty 2 and 4 gift units give 5 per unit. When that exceeds the
                            // line's own price, the price is capped and HasMan skips the remainder
                            // step.
                            OrgMoney = master.Add_Qty_Money / qty * Qty;
                            if (OrgMoney > saleflow.sale_price)
                            {
                                OrgMoney = saleflow.sale_price;
                                HasMan = true;
                            }
                            PromotionHelper.SetResultToSaleflow(saleflow, OrgMoney, master.plan_no, 2);
                            saleflow.spec_flag = master.rule_no.ToLower();
                            SumMoney = SumMoney + saleflow.sale_money;
                        }
                    }
                }

                if (tempSaleFlow != null && tempSaleFlow.Count > 0)
                {
                    listSaleFlow.AddRange(tempSaleFlow);
                }

                // The expected total is Add_Qty_Money * Qty. Any difference from the summed line
                // money, such as 0.01 after rounding, is added to the first gift line that matches
                // a chosen gift, and that line's price and pref_amt are then recomputed from its
                // money.
                decimal OrgAddMoney = master.Add_Qty_Money * Qty;
                decimal row_fen = OrgAddMoney - SumMoney;
                if (row_fen != 0 && !HasMan)
                {
                    foreach (t_rm_saleflow saleflow in listSaleFlow)
                    {
                        if (saleflow.is_sale_gift)
                        {
                            foreach (PromoteGift pg in LstPromoteGiftZZ)
                            {
                                if (saleflow.item_no == pg.Item_No && master.plan_no == saleflow.plan_no)
                                {
                                    saleflow.sale_money = saleflow.sale_money + row_fen;
                                    saleflow.sale_price = saleflow.sale_money / saleflow.sale_qnty;
                                    saleflow.pref_amt = saleflow.sale_qnty * (saleflow.source_price - saleflow.sale_price);
                                    row_fen = 0;
                                    break;
                                }
                            }
                            if (row_fen == 0)
                            {
                                break;
                            }
                        }
                    }
                }

                decimal mon = 0;
                List<t_rm_saleflow> lst1 = new List<t_rm_saleflow>();
                // Tags untagged lines listed under this plan in order, summing sale_money. When
                // the sum reaches Buy_Qty_Money, that group gets plan_no and not_acct. Without
                // Multiple_Flag "1" it stops after the first group. Otherwise the surplus carries
                // over: with a threshold of 100 and lines of 60, 50 and 70, the first two are
                // tagged, 10 carries over, and the third stays untagged at 80.
                foreach (t_rm_saleflow sa in listSaleFlow)
                {
                    if (string.IsNullOrEmpty(sa.plan_no) && sa.promote_plan.Contains(master.plan_no))
                    {
                        lst1.Add(sa);
                        mon += sa.sale_money;
                        if (mon >= master.Buy_Qty_Money)
                        {
                            foreach (t_rm_saleflow f in lst1)
                            {
                                f.plan_no = master.plan_no;
                                f.not_acct = master.notacc_flag == "1";
                            }
                            lst1.Clear();
                            if (master.Multiple_Flag != "1")
                            { break; }
                            mon -= master.Buy_Qty_Money;
                        }
                    }
                }

                #endregion
            }
            else if (isSelSave)
            {
                #region 非自备POS(将促销金额进行再次分摊)

                decimal SumMoney = 0;
                // Same rule as above: the larger multiple scales the add-on money.
                decimal Qty = BuyItemQty;
                if (BuyGiftQty > BuyItemQty)
                {
                    Qty = BuyGiftQty;
                }
                foreach (PromoteGift pg in LstPromoteGift)
                {
                    ItemBll selItem = new ItemBll(PromotionHelper.IsItemQLocal, PromotionHelper.IsShowColorSize);

                    // Called before each gift is fetched and again after all gifts, so in-range
                    // lines end at source price when the plan requires it.
                    CheckPrice(master, listSaleFlow);
                    //获取赠品信息
                    t_rm_saleflow sal = selItem.GetItemInfo(master.branch_no, pg.Item_No, pg.Gift_Qty, false, listSaleFlow);
                    if (sal != null)
                    {
                        decimal price = 0;
                        //amt代表兑换商品的金额
                        if (master.rule_no == "MA")
                        {
                            sal.sale_qnty = pg.Gift_Qty;
                            price = pg.Sale_Price;
                            if (price == 0)
                            {
                                sal.sell_way = "C";
                            }
                            else
                            {
                                sal.sell_way = "A";
                            }
                            PromotionHelper.SetResultToSaleflow(sal, price, master.plan_no, 2);
                            sal.spec_flag = master.rule_no.ToLower();
                            listSaleFlow.Add(sal);
                        }
                        else
                        {
                            sal.sale_qnty = pg.Gift_Qty;
                            sal.item_barcode = pg.Item_barcode;
                            sal.color_code = pg.Color_code;
                            sal.size_code = pg.Size_code;
                            // Each gift line is priced at Add_Qty_Money / DisItemQty * Qty. A zero
                            // price marks it as sell_way "C", otherwise "A".
                            price = master.Add_Qty_Money / DisItemQty * Qty;
                            sal.sell_way = price == 0 ? "C" : "A";
                            sal.is_sale_gift = true;
                            PromotionHelper.SetResultToSaleflow(sal, price, master.plan_no, 2);

                            SumMoney = SumMoney + sal.sale_money;
                            sal.spec_flag = master.rule_no.ToLower();
                            listSaleFlow.Add(sal);
                        }
                    }
                }

                // Same remainder step as the self-POS path, but applied only when the plan charges
                // add-on money.
                if (LstPromoteGift.Count > 0 && master.Add_Qty_Money > 0)
                {
                    decimal Money = master.Add_Qty_Money * Qty;
                    decimal row_fen = Money - SumMoney;
                    if (row_fen != 0)
                    {
                        foreach (t_rm_saleflow saleflow in listSaleFlow)
                        {
                            if (saleflow.is_sale_gift)
                            {
                                foreach (PromoteGift pg in LstPromoteGift)
                                {
                                    if (saleflow.item_no == pg.Item_No && master.plan_no == saleflow.plan_no)
                                    {
                                        saleflow.sale_money = saleflow.sale_money + row_fen;
                                        saleflow.sale_price = saleflow.sale_money / saleflow.sale_qnty;
                                        saleflow.pref_amt = saleflow.sale_qnty * (saleflow.source_price - saleflow.sale_price);
                                        row_fen = 0;
                                        break;
                                    }
                                }
                                if (row_fen == 0)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }

                //返券处理
                if (master.GiftList != null && master.GiftList.Count > 0 && LstPromoteGift.Count == 0 && master.Add_Qty_Money > 0)
                {
                    // Coupon-only plan: there are no gift goods, but the money must still be
                    // collected. If the first line has more than one unit, one unit is split off
                    // and inserted at index 0. For example, a first line of 3 units at 20 with
                    // Money 5 becomes a new 1-unit line at 25 in front, and the original keeps 2
                    // units.
                    t_rm_saleflow tempSaleflow = null;
                    if (listSaleFlow[0].sale_qnty > 1)
                    {
                        //拆商品
                        tempSaleflow = listSaleFlow[0].Clone() as t_rm_saleflow;
                        tempSaleflow.flow_id = 0;
                        tempSaleflow.sale_qnty = 1;
                        listSaleFlow[0].sale_qnty = listSaleFlow[0].sale_qnty - 1;
                    }
                    if (tempSaleflow != null)
                    {
                        listSaleFlow.Insert(0, tempSaleflow);
                        tempSaleflow = null;
                    }
                    decimal itemPrice = 0;
                    t_rm_saleflow model = listSaleFlow[0];
                    decimal Money = master.Add_Qty_Money * Qty;
                    itemPrice = model.sale_price + Money;
                    PromotionHelper.SetResultToSaleflow(model, itemPrice, master.plan_no, 2);
                    // The memo records the number of coupons and the amount paid for them.
                    model.memo = "赠送礼券[" + DisGiftQty + "] 张,支付" + Money.ToString("0.00") + "元,";
                    model.spec_flag = master.rule_no.ToLower();
                }

                CheckPrice(master, listSaleFlow);

                #region 再次将参与促销的所有商品打上促销标记

                // Same grouping as on the self-POS path, but it sums sale_qnty instead of
                // sale_money against Buy_Qty_Money.
                decimal mon = 0;
                List<t_rm_saleflow> lst1 = new List<t_rm_saleflow>();
                foreach (t_rm_saleflow sa in listSaleFlow)
                {
                    if (string.IsNullOrEmpty(sa.plan_no) && sa.promote_plan.Contains(master.plan_no))
                    {
                        lst1.Add(sa);
                        mon += sa.sale_qnty;
                        if (mon >= master.Buy_Qty_Money)
                        {
                            foreach (t_rm_saleflow f in lst1)
                            {
                                f.plan_no = master.plan_no;
                                f.not_acct = master.notacc_flag == "1";
                            }
                            lst1.Clear();
                            if (master.Multiple_Flag != "1")
                            { break; }
                            mon -= master.Buy_Qty_Money;
                        }
                    }
                }

                #endregion

                // For plans with vip_limit, when no line carries this plan, the first line listing
                // it in promote_plan is relabelled to it. Its previous plan and flag are logged
                // first.
                if (master.vip_limit > 0)
                {
                    if (listSaleFlow.FindIndex(s => s.plan_no == master.plan_no) < 0)
                    {
                        var arr = listSaleFlow.Find(delegate(t_rm_saleflow s) { return s.promote_plan.Contains(master.plan_no); });
                        if (arr != null)
                        {
                            LogWriter.WriteLog(string.Format("货号[{0}],原促销单号[{1}][{2}]，替换为促销单号[{3}][{4}]", arr.item_no, arr.plan_no, arr.spec_flag, master.plan_no, master.rule_no.ToLower()), false);
                            arr.plan_no = master.plan_no;
                            arr.spec_flag = master.rule_no.ToLower();
                        }
                    }
                }

                #endregion
            }

            return true;
        }

        /// <summary>
        /// 判断是否按原价计算
        /// </summary>
        /// <param name="master"></param>
        /// <param name="listSaleFlow"></param>
        private void CheckPrice(t_rm_plan_master master, List<t_rm_saleflow> listSaleFlow)
        {
            // Applies either to public plans when IsPromotionSourceCx is set, or to non-public
            // plans with orgi_compute.
            if (master.pub_flag && spCont.SParam.IsPromotionSourceCx  || !master.pub_flag && master.orgi_compute)
            {
                List<t_rm_saleflow> range_saleflow = null;
                //判断范围
                if (master.range_flag.ToUpper().Trim() == "A")
                {
                    range_saleflow = listSaleFlow;
                }
                else if (master.range_flag.ToUpper().Trim() == "C")
                {
                    range_saleflow = new List<t_rm_saleflow>();
                    foreach (t_rm_saleflow saleflow in listSaleFlow)
                    {
                        if (saleflow.sell_way == "C" || saleflow.is_sale_gift)
                            continue;

                        if (PromotionHelper.IsExists(saleflow.item_clsno, master.Buy_Item, false))
                        {
                            range_saleflow.Add(saleflow);
                        }
                    }
                }
                else if (master.range_flag.ToUpper().Trim() == "B")
                {
                    range_saleflow = new List<t_rm_saleflow>();
                    foreach (t_rm_saleflow saleflow in listSaleFlow)
                    {
                        if (saleflow.sell_way == "C" || saleflow.is_sale_gift)
                            continue;

                        if(PromotionHelper.IsExists(saleflow.item_brand, master.Buy_Item, spCont.SParam.UseEqualForPP))
                        {
                            range_saleflow.Add(saleflow);
                        }
                    }
                }
                else if (master.range_flag.ToUpper().Trim() == "I")
                {
                    range_saleflow = new List<t_rm_saleflow>();
                    foreach (t_rm_saleflow saleflow in listSaleFlow)
                    {
                        if (saleflow.sell_way == "C" || saleflow.is_sale_gift)
                            continue;

                        if (saleflow.item_no.ToUpper().Equals(master.Buy_Item.ToUpper()))
                        {
                            range_saleflow.Add(saleflow);
                        }
                    }
                }
                else if (master.range_flag.ToUpper().Trim() == "M")
                {
                    range_saleflow = new List<t_rm_saleflow>();
                    //交叉混合
                    if (master.cross_flag == "1")
                    {
                        foreach (t_rm_saleflow saleflow in listSaleFlow)
                        {
                            if (PromotionHelper.IsExistsForCrossCB(master.DtMixRange, saleflow.item_clsno, saleflow.item_brand, false))
                            {
                                range_saleflow.Add(saleflow);
                            }
                        }
                    }
                    else
                    {
                        foreach (t_rm_saleflow saleflow in listSaleFlow)
                        {
                            if (PromotionHelper.IsExists(master.DtMixRange, saleflow.item_clsno, saleflow.item_brand, false))
                            {
                                range_saleflow.Add(saleflow);
                            }
                        }
                    }
                }

                // Lines with sell_way "C" and gift lines are skipped again here, because the A and
                // M ranges did not filter them.
                if (range_saleflow != null)
                {
                    foreach (t_rm_saleflow saleflow in range_saleflow)
                    {
                        if (saleflow.sell_way == "C" || saleflow.is_sale_gift)
                            continue;

                        // Resets the line to its source price under this plan's number.
                        PromotionHelper.SetResultToSaleflow(saleflow, saleflow.source_price, master.plan_no, 2);
                    }
                }
            }
        }
    }    
}
