/*
 * Works out supermarket-style promotions for a sales ticket by sending each plan to a
 * rule-specific class chosen by its two-letter rule code. GetConditionPlan is the filter step: for
 * every plan master it decides which ticket lines qualify, adds up their quantity and amounts on
 * the master, sets PromoteFlag against the plan's threshold, and removes plans that fail or that
 * overlap with another plan. ExecResultOfTOT and ExecResultOfPLU then hand a plan or a plan list
 * to the matching calculator. SetResultToSaleflow and ResetSaleflow recompute a line's price and
 * money fields. Every method reads its switches through the one static context reference held
 * below.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Data;


using System.Windows.Forms;
using System.Threading;
using System.Xml.Serialization;
#endregion UsingDirectives

namespace PubConsole
{
    /// <summary>
    /// 系统通用函数、过程。
    /// </summary>
    public static class PromotionHelper
    {
        /// <summary>
        /// Obtained once, when the class is first used; every parameter check in this class goes
        /// through this single reference to SParam.
        /// </summary>
        static SpContext spCont = SpContext.GetMcContext();

        private static bool _isItemQLocal = false;
        public static bool IsItemQLocal
        {
            get
            {
                return _isItemQLocal;
            }
            set
            {
                _isItemQLocal = value;
            }
        }

        private static bool _isShowColorSize = false;
        public static bool IsShowColorSize
        {
            get
            {
                return _isShowColorSize;
            }
            set
            {
                _isShowColorSize = value;
            }
        }

        /// <summary>
        /// 退货商品是否参与促销
        /// </summary>
        public static bool ExcludeRetItem { get; set; }

        /// <summary>
        /// 计算促销PLU结果
        /// </summary>
        /// <param name="listSaleFlow">销售小票集</param>
        /// <param name="lstPlan">促销PLU计划列表</param>
        /// <param name="ruleNo">促销计划类型</param>
        /// <returns></returns>
        public static bool ExecResultOfPLU(string stockNo, List<t_rm_saleflow> listSaleFlow, List<t_rm_plan_master> lstPlan, string ruleNo, t_rm_saleflow curSale, string cardId, bool isSumItem, string vipType, bool byVipPrice = false, DataTable specPriceDt = null)
        {
            // The rule code alone picks the calculator. An unknown code does nothing, and the
            // method still returns true.
            switch (ruleNo)
            {
                //单品促销
                case "DD":
                    // DD is the only rule that receives stockNo, vipType, byVipPrice and
                    // specPriceDt.
                    new PromoteForDD().ExecForDD(stockNo, listSaleFlow, lstPlan, curSale, vipType, byVipPrice, cardId, specPriceDt);
                    break;
                //会员商品打折
                case "PT":
                    new PromoteForPT().ExecForPT(listSaleFlow, lstPlan, curSale, cardId);
                    break;
                //交叉打折
                case "PS":
                // PS and PM fall through to the same cross-discount handler.
                case "PM":
                    new PromoteForPS().ExecForPS(listSaleFlow, lstPlan, curSale, cardId);
                    break;
                //单品数量优惠
                case "DQ":
                    // DQ uses the same class as DD but through its separate quantity entry point.
                    new PromoteForDD().ExecForDQ(listSaleFlow, lstPlan, curSale);
                    break;
                //特价买赠
                case "PE":
                    new PromoteForPE().ExecForPE(listSaleFlow, lstPlan, curSale, isSumItem, cardId);
                    break;
                //自由品组合销售
                case "PQ":
                    new PromoteForPQ().ExecForPQ(listSaleFlow, lstPlan, curSale, cardId);
                    break;
                default:
                    break;
            }
            // Always true, whatever the handler did, so callers cannot use the result to learn
            // whether a promotion applied.
            return true;
        }

        #region 判断是否有满足促销返货的筛选一

        /// <summary>
        /// Loops over plans, and for each plan over every ticket line, collecting totals from
        /// matching lines onto the master. It then marks each plan met or not met and removes from
        /// lstPlanMaster, in place, every plan left with PromoteFlag false. is_vip_plus must be "1"
        /// for plans marked Plusonly to survive.
        /// </summary>
        public static void GetConditionPlan(List<t_rm_plan_master> lstPlanMaster, List<t_rm_saleflow> lstSaleflow,string is_vip_plus="0")
        {
            foreach (t_rm_plan_master master in lstPlanMaster)
            {
                // These totals are reset for each plan. totalSaleWoPM is the amount compared with
                // the threshold, and it is built from either source or sale money. totalSalePM is
                // always built from sale money. totalsourcePM is always built from source money.
                decimal saleQty = 0, totalSaleWoPM = 0, totalSalePM = 0,totalsourcePM=0;
                // Kept at 1 and only passed into PromoteSelGift for the self-service gift
                // selection.
                int minGift = 1;
                foreach (t_rm_saleflow saleflow in lstSaleflow)
                {
                    bool bsuitable = false; //筛选号

                    //优化满方案不适合商品输出
                    if (saleflow.sell_way == "C" || 
                        (saleflow.sell_way == "B" && (master.rule_no == "FH" || master.rule_no == "MH")))
                    {
                        // Lines with sell_way C never count toward any plan. Lines with sell_way B
                        // are left out only for FH and MH plans.
                        continue;
                    }

                    //允许打折flag="0"的FL方案
                    if ((spCont.SParam.ProductId.ToLower() == "hbfsv10" || spCont.SParam.ProductId =="56")
                        && master.rule_no == "FL"
                        && saleflow.sell_way == "B"
                        && saleflow.allow_flag == "0")
                    {
                        // For these two product IDs only, FL plans leave out B lines whose
                        // allow_flag is "0".
                        continue;
                    }

                    if (master.OnlItems.Count > 0)
                    {
                        if (!master.OnlItems.Contains(saleflow.item_no.Trim()))
                        {
                            // PromoteFlag is set here, but the threshold switch after the line
                            // loop assigns it again for every plan, so it is that later switch
                            // that decides whether the plan survives.
                            master.PromoteFlag = false;//只参加促销的商品列表判断
                            continue;
                        }
                    }
                    if (master.ExtItems.Count > 0)
                    {
                        if (master.ExtItems.Contains(saleflow.item_no.Trim()))
                        {
                            master.PromoteFlag = false;//不参加促销的商品列表判断
                            continue;
                        }
                    }

                    string noPrefer = saleflow.promote_flag;
                    if (noPrefer.Equals("N"))
                    {
                        // A line flagged "N" never counts toward any plan, but it can still be
                        // used in the self-service gift deduction further down.
                        continue;
                    }

                    // Lines already below source price are skipped unless specially priced lines
                    // may join. With both switches off, any price cut excludes the line: for
                    // example source 10 and sale 8 gives IsPrefer true and a skip. With only the
                    // "ex" switch on, lines whose spec_flag is pv or ^pv still count.
                    if ((!spCont.SParam.IsSpePriceJoinFull && !spCont.SParam.IsSpePriceJoinFullex && saleflow.sale_price < saleflow.source_price) ||
                        (!spCont.SParam.IsSpePriceJoinFull && spCont.SParam.IsSpePriceJoinFullex && (saleflow.spec_flag != "pv" && saleflow.spec_flag != "^pv" && saleflow.sale_price < saleflow.source_price)))
                    {
                        saleflow.IsPrefer = true;
                        continue;
                    }

                    //现挂价不能参与促销
                    if (spCont.SParam.ProductId.ToLower() == "sxposflag10")
                    {
                        // For this product ID, a line at full price that already carries a ps, pt
                        // or pm spec_flag and a plan_no is left out, unless specially priced lines
                        // may join.
                        if (!spCont.SParam.IsSpePriceJoinFull && saleflow.sale_price == saleflow.source_price && (saleflow.spec_flag.ToLower() == "ps" || saleflow.spec_flag.ToLower() == "pt" || saleflow.spec_flag.ToLower() == "pm") && !string.IsNullOrEmpty(saleflow.plan_no))
                        {
                            continue;
                        }
                    }


                    switch (master.range_flag)
                    {
                        case "A":
                            bsuitable = true;
                            break;
                        case "B":
                            // For these quantity-based M rules, Buy_Item may list several brands
                            // separated by "|". For example, "AB|CD" matches brand "cd01" by
                            // prefix, or needs an exact "CD" when UseEqualForPP is set.
                            if (master.rule_no == "MG" || master.rule_no=="MI" || master.rule_no=="ML" || master.rule_no == "MR" || master.rule_no=="MS" || master.rule_no=="MP" || master.rule_no=="MQ" || master.rule_no == "MA")
                            {
                                if (IsExists(saleflow.item_brand, master.Buy_Item, spCont.SParam.UseEqualForPP))
                                {
                                    bsuitable = true;
                                }
                            }
                            else if (master.rule_no == "MH")
                            {
                                // MH plans match against the mixed-range table whether range_flag
                                // is B or C.
                                if (IsExists(master.DtMixRange, saleflow.item_clsno, saleflow.item_brand, spCont.SParam.UseEqualForPP))
                                {
                                    bsuitable = true;
                                }
                            }
                            else
                            {
                                if (! spCont.SParam.UseEqualForPP)
                                {
                                    // Other rules treat Buy_Item as one brand code, compared
                                    // without regard to case.
                                    if (saleflow.item_brand.ToUpper().StartsWith(master.Buy_Item.ToUpper()))
                                    {
                                        bsuitable = true;
                                    }
                                }
                                else
                                {
                                    if (saleflow.item_brand.ToUpper().Equals(master.Buy_Item.ToUpper()))
                                    {
                                        bsuitable = true;
                                    }
                                }
                            }
                            break;
                        case "C":
                            if (master.rule_no == "MG" || master.rule_no=="MI" || master.rule_no=="ML" || master.rule_no=="MR" || master.rule_no=="MS" || master.rule_no=="MP" || master.rule_no=="MQ" || master.rule_no == "MA")
                            {
                                // No useEqual argument is passed, so class codes match by prefix:
                                // "01" matches class "0102".
                                if (IsExists(saleflow.item_clsno, master.Buy_Item))
                                {
                                    bsuitable = true;
                                }
                            }
                            else if (master.rule_no == "MH")
                            {
                                if (IsExists(master.DtMixRange, saleflow.item_clsno, saleflow.item_brand, spCont.SParam.UseEqualForPP))
                                {
                                    bsuitable = true;
                                }
                            }
                            else
                            {
                                // Other rules treat Buy_Item as one class prefix, compared without
                                // regard to case.
                                if (saleflow.item_clsno.ToUpper().StartsWith(master.Buy_Item.ToUpper()))
                                {
                                    bsuitable = true;
                                }
                            }
                            break;
                        case "I":
                            if (master.rule_no == "MH" && master.range_flag == "I")
                            {
                                // For MH plans, Buy_Item holds several item numbers joined by
                                // "|", and the item number must equal one of them.
                                if (IsExists(saleflow.item_no, master.Buy_Item, true))
                                {
                                    bsuitable = true;
                                }
                            }
                            else if (master.range_flag == "I" && saleflow.item_no.ToUpper().Equals(master.Buy_Item.ToUpper()))
                            {
                                bsuitable = true;
                            }
                            break;
                        case "M":
                            // With cross_flag "1", the line must match both a class row and a
                            // brand row of the table. Otherwise, matching either kind of row is
                            // enough.
                            if (master.cross_flag == "1")
                            {
                                if (IsExistsForCrossCB(master.DtMixRange, saleflow.item_clsno, saleflow.item_brand, spCont.SParam.UseEqualForPP))
                                {
                                    bsuitable = true;
                                }
                            }
                            else
                            {
                                if (IsExists(master.DtMixRange, saleflow.item_clsno, saleflow.item_brand, spCont.SParam.UseEqualForPP))
                                {
                                    bsuitable = true;
                                }
                            }
                            break;
                        case "S":
                            // Supplier matches are exact and ignore case.
                            if (saleflow.sup_no.ToUpper().Equals(master.Buy_Item.ToUpper()))
                            {
                                bsuitable = true;
                            }
                            break;
                        default:
                            break;
                    }
                    if (bsuitable)
                    {
                        if (master.rule_no == "FH" || master.rule_no == "FS" || master.rule_no == "FR"
                            || master.rule_no == "FL" || master.rule_no == "FM" || master.rule_no == "FP")
                        {
                            if (master.OnlItems.Count > 0 && !master.OnlItems.Contains(saleflow.item_no.Trim()))
                            {
                                bsuitable = false;//只参加促销的商品列表判断
                                continue;
                            }
                            if (master.ExtItems.Count > 0)
                            {
                                if (master.ExtItems.Contains(saleflow.item_no.Trim()))
                                {
                                    bsuitable = false;//不参加促销的商品列表判断
                                    continue;
                                }
                            }
                        }
                    }

                    // When ExcludeRetItem is on, return lines (negative sale_qnty) do not count
                    // toward FG, FL, MG or ML plans.
                    if ((bsuitable && ExcludeRetItem && saleflow.sale_qnty < 0))
                    {
                        if (master.rule_no == "FG" || master.rule_no == "FL"
                            || master.rule_no == "MG"
                            || master.rule_no == "ML")
                        {
                            bsuitable = false;
                        }
                    }

                    #region 计算符合条件的数量总额 eg：指定分类 指定品牌
                    if (bsuitable)
                    {
                        decimal cntQty = 0;
                        decimal cntPrice = 0;
                        cntQty = saleflow.sale_qnty;
                        totalSalePM += saleflow.sale_money;
                        // The threshold amount uses source money either for a public plan when
                        // IsPromotionBySource is set, or for a non-public plan with orgi_cond.
                        // Otherwise it uses sale money. For example, quantity 2 at source 10 and
                        // sale 8 adds 20 on the source basis and 16 on the sale basis.
                        if ((master.pub_flag && spCont.SParam.IsPromotionBySource) || (!master.pub_flag && master.orgi_cond))
                        {
                            //混合扩展，调取买赠包含内部券，小票的满足金额要用内部小票的实际金额参与计算
                            if (master.pub_flag && spCont.SParam.ExtGiftPromotionCon)
                            {
                                // A public plan with ExtGiftPromotionCon still uses sale money for
                                // its FL and ML discount rules.
                                if (master.rule_no == "FL" || master.rule_no == "ML")
                                {
                                    cntPrice = saleflow.sale_money;
                                }
                                else
                                {
                                    cntPrice = saleflow.source_money;
                                }
                            }
                            else
                            {
                                cntPrice = saleflow.source_money;
                            }
                        }
                        else
                        {
                            cntPrice = saleflow.sale_money;
                        }
                        totalSaleWoPM = totalSaleWoPM + cntPrice;
                        saleQty = saleQty + cntQty;
                        // After these totals, the plan number plus "|" is appended to the line's
                        // promote_plan. The self-service deduction below uses Contains on that
                        // text to find the lines counted for this plan.
                        totalsourcePM = totalsourcePM + saleflow.source_money;

                        //统计金额和数量后，标记命中的促销方案 -- 不含打折商品 2021-10-28
                        saleflow.promote_plan += master.plan_no + "|";
                    }
                    #endregion
                }

                // These four totals are written to the master before any self-service deduction.
                // The deduction then reduces them in place.
                master.AllSaleAmt = totalSaleWoPM;//可用促销金额
                master.SaleAmt = totalSalePM;//应收金额
                master.SaleQty = saleQty;
                master.SourceAmt = totalsourcePM;

                //优化自助机里的买满送赠品超过5个，只计算第一次赠送的结果
                List<PromoteGift> tmplstPromot = new List<PromoteGift>();
                List<PromoteGift> tmpPG = new List<PromoteGift>();
                // Self-service POS only, for MG, MI, FG and FI: PromoteSelGift builds the gift
                // lists. Each counted ticket line that matches a gift item in LstPromoteGiftZZ has
                // the part covered by the remaining Gift_Qty subtracted from the master totals.
                if (spCont.SParam.is_SelfPos)
                {
                    if (master.rule_no == "MG" || master.rule_no == "MI" || master.rule_no == "FG" || master.rule_no == "FI")
                    {
                        PubConsole.BLL.PromoteSelGift psg = new PubConsole.BLL.PromoteSelGift(master, minGift, spCont.SParam.IsNotPosCxMaMultiple, spCont.SParam.gift_num);
                        if (psg.isSelect)
                        {
                            tmplstPromot = psg.LstPromoteGift;
                            tmpPG = psg.LstPromoteGiftZZ;
                        }
                        if (spCont.SParam.is_SelfPos && tmpPG != null && tmpPG.Count > 0)
                        {
                            // tmpi starts at the number of entries in LstPromoteGift. It drops by
                            // one each time a gift's Gift_Qty is used up, and once it reaches zero
                            // every further line breaks out at once.
                            int tmpi = tmplstPromot.Count;

                            foreach (t_rm_saleflow saleflow in lstSaleflow)
                            {
                                decimal srcAmt = 0, saleQnty = 0;
                                foreach (PromoteGift PromAmount in tmpPG)
                                {
                                    if (tmpi > 0)
                                    {
                                        decimal tmpAmt = PromAmount.Gift_Qty;
                                        if (PromAmount.Item_No == saleflow.item_no && tmpAmt > 0 && saleflow.promote_plan.Contains(master.plan_no))
                                        {
                                            if (master.Buy_Item == PromAmount.Item_No && master.Multiple_Flag == "1"
                                                && master.range_flag == "I" && PromAmount.tmpFlag != "1")
                                            {
                                                // When the plan's own Buy_Item is the gift item,
                                                // with Multiple_Flag "1" and an item range, Gift_Qty
                                                // is halved once, rounding up (7 becomes 4). tmpFlag
                                                // "1" stops later lines from halving it again.
                                                PromAmount.Gift_Qty = Math.Ceiling(PromAmount.Gift_Qty / 2);
                                                PromAmount.tmpFlag = "1";
                                            }
                                            if (PromAmount.Gift_Qty > 0)
                                            {
                                                decimal tmpQty = saleflow.sale_qnty - PromAmount.Gift_Qty;
                                                PromAmount.Gift_Qty = PromAmount.Gift_Qty - saleflow.sale_qnty;
                                                if (tmpQty > 0)
                                                {
                                                    if ((master.pub_flag && spCont.SParam.IsPromotionBySource) || (!master.pub_flag && master.orgi_cond))
                                                        srcAmt = (saleflow.sale_qnty - tmpQty) * saleflow.source_price;
                                                    else
                                                        srcAmt = (saleflow.sale_qnty - tmpQty) * saleflow.sale_price;
                                                    saleQnty = saleflow.sale_qnty - tmpQty;
                                                    // In this branch totalSalePM and totalsourcePM hold
                                                    // the deduction for this line only, replacing the
                                                    // totals already copied to the master.
                                                    totalSalePM =  (saleflow.sale_qnty - tmpQty) * saleflow.sale_price ;
                                                    totalsourcePM = (saleflow.sale_qnty - tmpQty) * saleflow.source_price;
                                                }
                                                else
                                                {
                                                    if ((master.pub_flag && spCont.SParam.IsPromotionBySource) || (!master.pub_flag && master.orgi_cond))
                                                        srcAmt = saleflow.sale_qnty * saleflow.source_price;
                                                    else
                                                        srcAmt = saleflow.sale_qnty * saleflow.sale_price ;
                                                    saleQnty = saleflow.sale_qnty;
                                                    totalSalePM =  (saleflow.sale_money);
                                                    totalsourcePM = saleflow.source_money;
                                                }
                                                LogWriter.WriteLog("[" + master.plan_no + "][" + saleflow.item_no + "]自助买满送赠品冲减前：AllSaleAmt:" + master.AllSaleAmt + ",SaleAmt:" + master.SaleAmt + ",SaleQty:" + master.SaleQty + ",SourceAmt:" + master.SourceAmt);
                                                master.AllSaleAmt = master.AllSaleAmt - srcAmt;
                                                master.SaleAmt = master.SaleAmt - totalSalePM;//应收金额
                                                master.SaleQty = master.SaleQty - saleQnty;
                                                master.SourceAmt = master.SourceAmt - totalsourcePM;

                                                // The locals are resynced so that the threshold
                                                // switch below sees the reduced quantity and amount.
                                                saleQty = master.SaleQty;
                                                totalSaleWoPM = master.AllSaleAmt;
                                                LogWriter.WriteLog("[" + master.plan_no + "][" + saleflow.item_no + "]自助买满送赠品冲减后：AllSaleAmt:" + master.AllSaleAmt + ",SaleAmt:" + master.SaleAmt + ",SaleQty:" + master.SaleQty + ",SourceAmt:" + master.SourceAmt);
                                                if (PromAmount.Gift_Qty <= 0)
                                                    tmpi--;
                                            }
                                        }
                                    }
                                    else
                                        break;
                                }
                            }
                        }
                    }
                }

                // The M rules listed compare Buy_Qty_Money with quantity, and every other rule
                // compares it with the threshold amount. For example, MG needing 3 with quantity 3
                // passes, while FG needing 100 with 99.5 fails.
                switch (master.rule_no)
                {
                    case "MG":
                    case "MI":
                    case "ML":
                    case "MR":
                    case "MS":
                    case "MP":
                    case "MQ":
                    case "MA":
                        if (master.Buy_Qty_Money <= saleQty)
                        {
                            master.PromoteFlag = true;
                        }
                        else
                        {
                            master.PromoteFlag = false;
                        }
                        break;
                    default:
                        if (master.Buy_Qty_Money <= totalSaleWoPM)
                        {
                            master.PromoteFlag = true;
                        }
                        else
                        {
                            master.PromoteFlag = false;
                        }
                        break;
                }
            }

            // Plans that missed their threshold are removed here, before any overlap cleanup.
            lstPlanMaster.RemoveAll(a => a.PromoteFlag == false);

            #region 按商品满足促销条件规则方案清理
            // Overlap cleanup runs only when is_PopSel is off. Flags are cleared inside the loop
            // and the list is shrunk only after the loop ends, because removing items during
            // foreach would break the enumeration.
            if (!spCont.SParam.is_PopSel)
            {
                foreach (t_rm_plan_master master in lstPlanMaster)
                {
                    if (master.rule_no == "FI" || master.rule_no == "MI" || master.rule_no == "FG" || master.rule_no == "MG" || master.rule_no == "FR" || master.rule_no == "FS")
                    {
                        if (master.PromoteFlag)
                        {
                            List<t_rm_plan_master> temp = new List<t_rm_plan_master>();
                            // For FR and FS, the lower tiers of the same plan_no with the same
                            // Buy_Item and range are cleared. For example, tiers 100 and 200 both
                            // met by 250 leave only the 200 tier.
                            if (master.rule_no == "FR" || master.rule_no == "FS")
                                temp = lstPlanMaster.FindAll(a => a.rule_no == master.rule_no && a.Buy_Item.ToUpper() == master.Buy_Item.ToUpper() 
                                            && a.range_flag == master.range_flag && a.Buy_Qty_Money < master.Buy_Qty_Money 
                                            && a.PromoteFlag == true && a.plan_no == master.plan_no);
                            else
                                //FG规则，有金额返回值的，取促销商品条件达标的方案只保留一个，清除其他方案
                                temp = lstPlanMaster.FindAll(a => !ReferenceEquals(a, master) && a.rule_no == master.rule_no && a.Buy_Item.ToUpper() == master.Buy_Item.ToUpper() && a.range_flag == master.range_flag && (a.Add_Qty_Money != 0) && (a.PromoteFlag == true));

                            // Every other flagged plan with the same rule, Buy_Item and range_flag
                            // and a nonzero Add_Qty_Money is cleared. Plans already cleared skip
                            // their own pass, so which plan survives depends on the list order.
                            if (temp != null && temp.Count > 0)
                            {
                                foreach (t_rm_plan_master a in temp)
                                {
                                    a.PromoteFlag = false;
                                }
                            }
                        }
                    }
                }
                lstPlanMaster.RemoveAll(a => a.PromoteFlag == false);
            } 
            #endregion

            #region 无条件赠送方案清理
            foreach (t_rm_plan_master master in lstPlanMaster)
            {
                if (master.rule_no == "FV" || master.rule_no=="MV")
                {
                    if (master.PromoteFlag)
                    {
                        List<t_rm_plan_master> temp = new List<t_rm_plan_master>();
                        // 不是会员，但活动会员返券方案标记为会员专享（Plusonly=1），则设置促销标记为false。
                        temp = lstPlanMaster.FindAll(a => a.rule_no == master.rule_no && a.PromoteFlag == true && (a.Plusonly == "1"&& is_vip_plus != "1"));
                        if (temp != null && temp.Count > 0)
                        {
                            foreach (t_rm_plan_master a in temp)
                            {
                                a.PromoteFlag = false;
                            }
                        }
                    }
                }
            }
            lstPlanMaster.RemoveAll(a => a.PromoteFlag == false);
            #endregion
            if(lstPlanMaster==null) LogWriter.WriteLog("执行GetConditionPlan 处理后输出促销方案列表:" + "NULL", false);
            else LogWriter.WriteLog("执行GetConditionPlan 处理后输出促销方案列表:" + lstPlanMaster.Count, false);
        }
        #endregion

        #region 筛选二。具体计算结果，并返回促销计算明细

        /// <summary>
        /// Runs the result calculation for one already-qualified plan, chosen by its rule code.
        /// Unknown codes do nothing. The return value is always false.
        /// </summary>
        public static bool ExecResultOfTOT(List<t_rm_saleflow> listSaleFlow, t_rm_plan_master master, bool IsNotPosCxMaMultiple, bool IsNonStockSale, decimal gift_num, string cardId)
        {
            switch (master.rule_no)
            {
                case "DA":
                    PromoteForDA pro=new PromoteForDA();
                    pro.ExecResultDA(listSaleFlow, master); 
                    break;
                //满赠
                case "FG":
                case "MG":
                case "MQ":
                case "MA":
                    PromoteForFG fg = new PromoteForFG();
                    // FG, MG, MQ and MA share the gift calculator, which receives the multiple,
                    // non-stock sale and gift-count switches from the caller.
                    fg.ExecResultFG(listSaleFlow, master, IsNotPosCxMaMultiple, IsNonStockSale, gift_num); 
                    break;
                //满返
                case "FI":
                case "MI":
                    PromoteForFI FI = new PromoteForFI();
                    FI.ExecResultFI(listSaleFlow, master, IsNotPosCxMaMultiple, IsNonStockSale, gift_num); 
                    break;  
                //满减
                case "FR":
                case "FS":
                case "MS":
                case "MR":
                    new PromoteForFR().ExecResultFR(listSaleFlow, master); 
                    break;
                //满折
                case "FL":
                case "ML":
                    new PromoteForFL().ExecResultFL(listSaleFlow, master);
                    break;
                //组合优惠及限时组合优惠
                case "FP":
                case "MP":
                    new PromoteForMP().ExecResultFR(listSaleFlow, master);
                    break;
                //限时特价
                case "MT":
                    new PromoteForMP().ExecResultMT(listSaleFlow, master);
                    break;
                //多件折扣
                case "FM":
                case "MM":
                    new PromoteForFM().ExecResultFM(listSaleFlow, master);
                    break;
                //霸王条款
                case "FH":
                case "MH":
                    // When TheadExecFH is "1", FH and MH run on a new thread with a larger stack.
                    // The caller polls Finish under mf.flock every 10 ms, so the call still blocks
                    // until the work is done.
                    if (spCont.SParam.TheadExecFH == "1")
                    {
                        PromoteForFH mf = new PromoteForFH();
                        mf.ListSaleFlow = listSaleFlow;
                        mf.Master = master;
                        Thread t = new Thread(mf.ExecResultFH, 10240 * 1000); //currently 10MB
                        // Passes 0, the same value the direct call gives as its third argument.
                        t.Start(0);
                        bool bFinish;
                        do
                        {
                            Thread.Sleep(10);
                            lock (mf.flock)
                            {
                                bFinish = mf.Finish;
                            }
                        } while (!bFinish);

                        LogWriter.WriteLog("ExecResultFH Thread Finish", false);
                        // Only the local parameter is reassigned. The caller sees the results only
                        // through changes made to the list object it passed in.
                        listSaleFlow = mf.ListSaleFlow;
                    }
                    else
                    {
                        PromoteForFH mf = new PromoteForFH();
                        mf.ExecResultFH(listSaleFlow, master, 0);
                    }
                    break;
                case "FV"://无条件返券
                    PromoteForFV pv=new PromoteForFV();
                    pv.ExecResultFV(listSaleFlow, master);
                    break;
                default:
                    break;
            }
            // Always false, whichever branch ran.
            return false;
        }
        #endregion

        /// <summary>
        /// 处理满折163、164、165
        /// </summary>
        /// <param name="listSaleFlow"></param>
        /// <param name="master"></param>
        public static bool ExecResultOfPG(List<t_rm_saleflow> listSaleFlow,List<t_rm_promotion_gp> lstPromotGP, List<PromPG_saleflow> LstTempPromPG, string cardId="")
        {
            // Variant that also passes the caller's temporary PG line list to the calculator.
            return new PromoteForPG().ExecResultPG(listSaleFlow, lstPromotGP, LstTempPromPG, cardId);
        }

        public static bool ExecResultOfPG(List<t_rm_saleflow> listSaleFlow, List<t_rm_promotion_gp> lstPromotGP, string cardId = "")
        {
            // Same calculation without the temporary list. The result comes from PromoteForPG.
            return new PromoteForPG().ExecResultPG(listSaleFlow, lstPromotGP, cardId);
        }

        /// <summary>
        /// 限时组合优惠明细行GOOD定义折扣为0.90
        /// </summary>
        /// <param name="listSaleFlow"></param>
        /// <returns></returns>
        public static bool ExecForPETOT(List<t_rm_saleflow> listSaleFlow, List<t_rm_plan_master> lstPlan)
        {
            // count is taken before any clones are added, so the outer loop covers only the
            // original flow_id values 1 to count.
            int count = 0;
            t_rm_saleflow flow2 = null;
            t_rm_plan_master master = new t_rm_plan_master();
            foreach (t_rm_saleflow flow in listSaleFlow)
            {
                count++;
            }
            for (int i = 0; i < count; i++)
            {
                foreach (t_rm_saleflow flow in listSaleFlow)
                {
                    // Pass i picks the line whose flow_id is i+1, with at least 2 units, not
                    // flagged "N" and not sold as C.
                    if ((i == (flow.flow_id - 1)) && flow.sale_qnty >= 2 && flow.promote_flag != "N" && flow.sell_way != "C")
                    {
                        master = lstPlan.Find(a => a.range_flag == "I" && a.Buy_Item.ToUpper() == flow.item_no.ToUpper());
                        // When the item has no item-range plan, the search for this pass stops and
                        // nothing is split.
                        if (master == null) break;
                        if (flow.item_no.ToUpper().Equals(master.Buy_Item.ToUpper()))
                        {
                            flow2 = flow.Clone() as t_rm_saleflow;
                            // The clone has flow_id 0, which no value of i can match, so it is
                            // never split again.
                            flow2.flow_id = 0;
                            // The clone takes half the quantity, truncated to a whole number, and
                            // the original keeps the rest. For example, 5 becomes 2 on the clone
                            // and 3 on the original.
                            flow2.sale_qnty = (int)(flow.sale_qnty / 2);
                            flow.sale_qnty = flow.sale_qnty - flow2.sale_qnty;
                            break;
                        }
                    }
                }
                if (flow2 != null)
                {
                    // spec_flag is set after SetResultToSaleflow because that method clears it.
                    SetResultToSaleflow(flow2, master.Result_Price, master.plan_no);
                    flow2.spec_flag = "pe";
                    // Adding happens after the inner foreach has finished, so the list is not
                    // changed while it is being enumerated.
                    listSaleFlow.Add(flow2);
                    flow2 = null;
                }
            }
            return true;
        }

        /// <summary>
        /// 清除临时赠送信息
        /// </summary>
        public static void ResetSaleflow(t_rm_saleflow saleflow, bool roolBack)
        {
            // When roolBack is set, the price goes back to source_price and the plan, gift and
            // rate markers are cleared. The money fields are recomputed in every case.
            if (roolBack)
            {
                saleflow.sale_price = saleflow.source_price;
                saleflow.spec_flag = string.Empty;
                saleflow.plan_no = string.Empty;
                saleflow.giftcert_no = string.Empty;
                saleflow.vmplan_no = string.Empty;
                saleflow.dec_rate = 0;
            }
            const int decimals = 2;
            // Rounded to 2 decimals with halves away from zero, so 3.335 times 1 gives 3.34.
            saleflow.sale_money = Math.Round(saleflow.sale_price * saleflow.sale_qnty, decimals, MidpointRounding.AwayFromZero);
            saleflow.source_money = Math.Round(saleflow.source_price * saleflow.sale_qnty, decimals, MidpointRounding.AwayFromZero);
            saleflow.pref_amt = Math.Round((saleflow.source_price - saleflow.sale_price) * saleflow.sale_qnty, decimals, MidpointRounding.AwayFromZero);
        }
        /// <summary>
        /// 设置小票产出对应的字段
        /// </summary>
        /// <param name="saleflow"></param>
        /// <param name="specPrice"></param>
        /// <param name="planNo"></param>
        public static void SetResultToSaleflow(t_rm_saleflow saleflow, decimal specPrice, string planNo,int decimals=2)
        {
            //4位小数精度
            if (spCont.SParam.IsPromCaculate4Decimal)
            {
                // The 4-decimal switch overrides any decimals argument, but only for the unit
                // price.
                decimals = 4;
            }

            saleflow.sale_price = Math.Round(specPrice, decimals, MidpointRounding.AwayFromZero);
            // Money fields are always rounded to 2 decimals: a price of 8.3333 on 3 units gives
            // 24.9999, which is stored as 25.00.
            saleflow.sale_money = Math.Round(saleflow.sale_price * saleflow.sale_qnty,2, MidpointRounding.AwayFromZero);
            saleflow.source_money = Math.Round(saleflow.source_price * saleflow.sale_qnty, 2, MidpointRounding.AwayFromZero);
            // pref_amt is not rounded here. With source 10, price 8.3333 and 3 units it holds
            // 5.0001.
            saleflow.pref_amt = (saleflow.source_price - saleflow.sale_price) * saleflow.sale_qnty;
            saleflow.plan_no = planNo;
            saleflow.spec_flag = string.Empty;
        }

        /// <summary>
        /// 判断参数关系是否存在促销数据中
        /// </summary>
        public static bool IsExists(string clsBrand, string buyItem,bool useEqual = false)
        {
            // Empty pieces, such as after a trailing "|", are ignored. For example, "A1|B2|" with
            // "b234" matches on "B2" by prefix, and an empty buyItem returns false.
            string[] buyItems = buyItem.Split('|');
            if (buyItems != null && buyItems.Length > 0)
            {
                foreach (string item in buyItems)
                {
                    if (!string.IsNullOrEmpty(item))
                    {
                        if (useEqual)
                        {
                            if (!clsBrand.ToUpper().Equals(item.ToUpper()))
                                continue;
                            else
                                return true;
                        }
                        else
                        {
                            if (!clsBrand.ToUpper().StartsWith(item.ToUpper()))
                                continue;
                            else
                                return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 判断参数关系是否存在混合促销数据中
        /// </summary>
        public static bool IsExists(DataTable dtMixRange, string clsNo, string brandNo, bool useEqualForPP = false)
        {
            // Any single matching row is enough. Class rows always match by prefix, and only brand
            // rows honour useEqualForPP. A null or empty table gives false.
            if (dtMixRange != null && dtMixRange.Rows.Count > 0)
            {
                foreach (DataRow dr in dtMixRange.Rows)
                {
                    string rangeType = dr["RangeType"].ToString().Trim().ToUpper();
                    string rangeNo = dr["RangeCode"].ToString().Trim().ToUpper();

                    if (rangeType == "C" && clsNo.Trim().ToUpper().StartsWith(rangeNo))
                        return true;
                    if (rangeType == "B")
                    {
                        if (useEqualForPP)
                        {
                            if (brandNo.Trim().ToUpper().Equals(rangeNo))
                                return true;
                            else
                                continue;
                        }
                        else
                        {
                            if (brandNo.Trim().ToUpper().StartsWith(rangeNo))
                                return true;
                            else
                                continue;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 判断请购品牌交又方式
        /// </summary>
        public static bool IsExistsForCrossCB(DataTable dtMixRange, string clsNo, string brandNo, bool useEqualForPP = false)
        {
            // Both flags are needed, so the table must contain at least one matching class row and
            // one matching brand row, not necessarily the same row. A class match without a brand
            // match returns false.
            bool bIsExistsC = false;
            bool bIsExistsB = false;

            if (dtMixRange != null && dtMixRange.Rows.Count > 0)
            {
                foreach (DataRow dr in dtMixRange.Rows)
                {
                    string rangeType = dr["RangeType"].ToString().Trim().ToUpper();
                    string rangeNo = dr["RangeCode"].ToString().Trim().ToUpper();

                    if (rangeType == "C" && clsNo.Trim().ToUpper().StartsWith(rangeNo))
                        bIsExistsC = true;

                    if (rangeType == "B")
                    {
                        if (useEqualForPP)
                        {
                            if (brandNo.Trim().ToUpper().Equals(rangeNo))
                                bIsExistsB = true;
                        }
                        else
                        {
                            if (brandNo.Trim().ToUpper().StartsWith(rangeNo))
                                bIsExistsB = true;
                        }
                    }
                }
            }

            if (bIsExistsC)
                return bIsExistsB;
            else
                return false;
        }

        /// <summary>
        /// 执行VB方案各品牌数量及金额统计
        /// </summary>
        public static void ExecResultOfVB(List<t_rm_saleflow> listSaleFlow, DataTable dtPlans)
        {
			// Fills the per-brand quantity and amount totals for VB plans through PromoteForVB.
			new PromoteForVB().ExecResultVB(listSaleFlow, dtPlans);
        }

        /// <summary>
        /// 返回更新VIP摘要信息
        /// </summary>
        public static bool ExecResultOfDM(List<t_rm_saleflow> listSaleFlow, List<t_rm_promotion_dm> lstPromotDM)
        {
            // The result comes from PromoteForDM.
            return new PromoteForDM().ExecResultDM(listSaleFlow, lstPromotDM);
        }

        /// <summary>
        /// False for an empty card or when there is no server connection. When connected, the
        /// server's answer is turned into text with TryStr; an answer equal to the card number
        /// gives false, and any other answer gives true.
        /// </summary>
        public static bool CheckVipnewFlag(string cardId, string range, string rangeitem)
        {
            if (cardId == string.Empty)
                return false;
            //新版本中
            if (spCont.SParam.SGConn.IsConnectServer)
            {
                object returnresult = spCont.SParam.SGConn.ServerDal.CheckVipisnew(cardId, range, rangeitem);
                if (returnresult.TryStr() == cardId)
                    return false;
            }
            else return false;
            return true;
        }

    }
}
