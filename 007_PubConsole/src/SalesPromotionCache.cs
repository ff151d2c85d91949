/*
 * Keeps a process-wide static cache of promotion plans and answers which ones apply to a sale
 * line. Add parses plan rows into SalesPromotion objects. AddDetail must run after Add, because it
 * attaches rule rows only to plans already cached; it chooses one of two parsers by rule code and
 * then marks the plan loaded. GetValidPromotions filters the loaded plans by time window and
 * SalesPromotion.Exists. Details from special-price plans also go into a shared list, so offers
 * from different plans that cover the same goods can be settled by confirm date.
 */
namespace PubConsole
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text.RegularExpressions;

    public class SalesPromotionCache
    {

        /// <summary>
        /// Static and shared by every method; it is replaced, not cleared, by Reset.
        /// </summary>
        private static List<SalesPromotion> _sp = new List<SalesPromotion>();
        /// <summary>
        /// Details from the DD, PE, PS and PM rules across all plans, kept so overlapping specials
        /// from different plans can be compared. Reset clears this list.
        /// </summary>
        private static List<PromotionDetail> _details = new List<PromotionDetail>();


        public static bool _initLocalPromotion = false;
        public static bool _bInitingHintInfoToCache = false;
        public static string _timeStampForPlan = string.Empty; 
        public static string _timeStampForLocal = string.Empty; 


        #region 促销方案
        /// <summary>
        /// Each row replaces any cached plan with the same plan_no. The removal happens before the
        /// approval and weekday checks, so a row that is unapproved or off-day drops the earlier
        /// copy without adding a new one.
        /// </summary>
        public static void Add(DataTable dtSp)
        {
            if (dtSp == null || dtSp.Rows.Count == 0) { return; }

            SalesPromotion sp;
            foreach (DataRow dr in dtSp.Rows)
            {
                var planno = SISString.TryStr(dr["plan_no"]);
                _sp.RemoveAll(p => p.PlanNo == planno);
                _details.RemoveAll(d => d.Master.PlanNo == planno);

                var flag = SISString.TryStr(dr["approve_flag"]);
                if (flag != "1") continue;

                if (!CheckValidWeek(SISString.TryStr(dr["week"]))) continue;

                sp = new SalesPromotion();
                sp.PlanNo = SISString.TryStr(dr["plan_no"]);
                sp.PlanName = SISString.TryStr(dr["plan_name"]);
                sp.VipType = SISString.TryStr(dr["vip_type"]);
                sp.IsTimeLimited = SISString.TryStr(dr["is_time"]) == "Y";
                sp.BeginTime = SISString.TryStr(dr["time_begin"]);
                sp.EndTime = SISString.TryStr(dr["time_end"]);
                sp.RuleNo = SISString.TryStr(dr["rule_no"]);
                sp.RangeFlag = SISString.TryStr(dr["range_flag"]);
                sp.CrossFlag = SISString.TryStr(dr["cross_flag"]);
                // DateTime.Now is passed as the fallback value for confirm_date, and this date
                // later decides which overlapping special price wins.
                sp.ConfirmDate = SISString.TryDateTime(dr["confirm_date"], DateTime.Now);
                sp.SectDis = SISString.TryStr(dr["sect_dis"]) == "1";
                sp.OverNoDis = SISString.TryStr(dr["over_nodis"]) == "1";
                sp.LimitType = SISString.TryStr(dr["card_limit"]);
                sp.MaxSelectNum = SISString.TryInt(dr["et_give_qty"]);

                switch (sp.RuleNo)
                {
                    case "DD":
                        sp.DiscountOnMemberPrice = SISString.TryStr(dr["multiple_flag"]) == "1";
                        break;
                    case "FS":
                    case "MS":
                        sp.IsMutiplied = true;
                        break;
                    case "FR":
                    case "FI":
                    case "FG":
                    case "FL":
                    case "FM":
                    case "FH":
                    case "MR":
                    case "MI":
                    case "MG":
                    case "ML":
                    case "MM":
                    case "MH":
                        sp.IsMutiplied = SISString.TryStr(dr["multiple_flag"]) == "1";
                        break;
                    case "FQ":
                        sp.MemberOnly = true;
                        break;
                    case "FV":
                        sp.IsMutiplied = SISString.TryStr(dr["multiple_flag"]) == "1";
                        sp.MemberOnly = true;
                        break;

                }

                _sp.Add(sp);
            }
        }

        /// <summary>
        /// Takes the distinct plan_no values of the table, then parses the rows of each plan that
        /// Add has already cached; rows for unknown plans are ignored.
        /// </summary>
        public static void AddDetail(DataTable dtDetail)
        {
            if (dtDetail == null || dtDetail.Rows.Count == 0) { return; }

            var lst = new List<string>();
            using (var dt = dtDetail.DefaultView.ToTable(true, "plan_no"))
            {
                foreach (DataRow r in dt.Rows)
                {
                    lst.Add(SISString.TryStr(r[0]));
                }
            }


            foreach (var no in lst)
            {
                // Add keeps plan_no unique, and SingleOrDefault depends on that, because it throws
                // when more than one element matches.
                var sp = _sp.SingleOrDefault(p => p.PlanNo == no);
                if (sp != null)
                {
                    // The filter is set on the caller's table view and stays there after this
                    // method returns.
                    dtDetail.DefaultView.RowFilter = string.Format("plan_no = '{0}'", no);

                    List<PromotionDetail> pds = null;

                    // The rules listed here keep their ranges on the plan itself
                    // (ItemNos/ClsNos/BrandNos); all other rules carry the range on each detail.
                    switch (sp.RuleNo)
                    {
                        case "DM":  //打折, 数量范围
                        case "MS":  //满减, 部分商品范围
                        case "MR":  //满赠, 部分商品范围 
                        case "MI":  //换购
                        case "MG":  //满赠礼品 
                        case "ML":  //低价换购
                        case "MP":
                        case "MM":  //折扣, 部分商品范围
                            pds = ConvertToDetailMode2(dtDetail.DefaultView, sp);
                            break;
                        default:
                            pds = ConvertToDetailMode1(dtDetail.DefaultView, sp);
                            break;
                    }

                    foreach (var pd in pds)
                    {
                        pd.LoadDescription();
                    }

                    // Replaces the plan's Details with the parsed list; Groups and the plan-level
                    // range lists are appended to by the parsers rather than replaced.
                    sp.Details = pds;
                    sp.IsLoaded = true;
                }
            }
        }

        public static void Reset()
        {
            // Clears the plans and the shared detail list; the status fields keep their
            // values.
            _sp = new List<SalesPromotion>();
            _details = new List<PromotionDetail>();
        }

        /// <summary>
        /// Turns rule_para/rule_val rows into details grouped by row_id. The rule_para prefix picks
        /// which field receives the value, and the field's meaning depends on the plan's RuleNo.
        /// Details of DD, PE, PS and PM plans are also registered in _details and checked against
        /// other plans.
        /// </summary>
        private static List<PromotionDetail> ConvertToDetailMode1(DataView dv, SalesPromotion sp)
        {
            var lst = new List<PromotionDetail>();
            // Drops this plan's earlier registrations so that reloading it does not leave stale
            // details in the comparison.
            _details.RemoveAll(d => d.Master == sp);

            string rp, rv;

            PromotionDetail pd;
            PromotionGroup pg;
            int groupId;
            int j, k, flag;

            foreach (DataRowView drv in dv)
            {
                rp = SISString.TryStr(drv["rule_para"]);
                // Values are uppercased to match the uppercased sale-line codes compared in
                // Exists.
                rv = SISString.TryStr(drv["rule_val"]).ToUpper();

                var id = SISString.TryDec(drv["row_id"]);

                // For PG the detail id comes from the number after the prefix, e.g. "ITEM2" gives
                // id 2 and "T3" gives id 3; rows with any other prefix are skipped.
                if (sp.RuleNo == "PG")
                {
                    int startIndex = -1;
                    if (rp.StartsWith("G") || rp.StartsWith("R") || rp.StartsWith("T"))
                    {
                        startIndex = 1;
                    }
                    else if (rp.StartsWith("ITEM") || rp.StartsWith("LIMI") || rp.StartsWith("VLIM"))
                    {
                        startIndex = 4;
                    }
                    else
                    {
                        continue;
                    }

                    id = (decimal)SISString.TryInt(rp.Substring(startIndex));
                }

                // Rows sharing an id accumulate into one detail.
                pd = lst.SingleOrDefault(d => d.Id == id);
                if (pd == null)
                {
                    pd = new PromotionDetail();
                    pd.Id = id;
                    pd.Master = sp;
                    lst.Add(pd);
                }

                // "R" rows carry the benefit value; FL and FV ignore them, and any rule not listed
                // stores the value as a discount.
                if (rp.StartsWith("R"))         //优惠方式
                {
                    switch (sp.RuleNo)
                    {
                        case "FL":
                        case "FV":
                            break;
                        case "PS":
                        case "PQ":
                        case "PT":
                        case "PG":
                        case "PM":
                            pd.PriceOnSale = SISString.TryDec(rv); break;
                        case "PE":
                            pd.PriceOnSale = SISString.TryDec(rv);
                            pd.EvenNumOnSale = true;
                            break;
                        case "FS": pd.AmtB = SISString.TryDec(rv); break;
                        case "FR":
                        case "FM":
                            pd.AmtM = SISString.TryDec(rv); break;
                        case "FI":
                        case "FG":
                        case "FQ":
                            pd.AddGift(rp, rv); break;
                        case "FH":
                        case "MH":
                            pd.AmtT = SISString.TryDec(rv); break;
                        default:
                            pd.Discount = SISString.TryDec(rv); break;

                    }
                }
                else if (rp.StartsWith("T"))    //优惠参数
                {
                    // PS and PM store the figure as a time count when LimitType is "6" and as a
                    // quantity otherwise; PT, FI and FG tell T1 and T2 apart.
                    switch (sp.RuleNo)
                    {
                        case "DA":      //折上折
                        case "FS":      //满减
                        case "FR":      //单品满赠
                        case "FL":      //满换购                
                        case "FV":      //满送优惠券
                            pd.AmtC = SISString.TryDec(rv); break;
                        case "DQ":      //折件数问题
                        case "DM":      //折数量范围
                        case "PQ":      //件件打折
                        case "PG":      //数量限购
                        case "FM":      //单品折扣,
                        case "FH":      //任选N件减
                        case "MH":      //任选N件减

                            pd.QtyC = SISString.TryDec(rv); break;
                        case "FQ":      //满第n件
                            pd.QtyC = SISString.TryDec(rv);
                            pd.Accumulative = true;
                            break;
                        case "PS":      //限价促销,限量
                        case "PM":      //单品特价, 限量
                            if (sp.LimitType == "6")
                                pd.LimitTime = SISString.TryDec(rv);
                            else
                                pd.LimitQty = SISString.TryDec(rv);
                            break;
                        case "PT":      //限时促销, 开始时间
                            if (rp == "T1") { pd.BeginTime = rv; }
                            else if (rp == "T2") { pd.EndTime = rv; }
                            break;
                        case "FI":      //单品换购, 换购价
                            if (rp == "T1") { pd.AmtP = SISString.TryDec(rv); }
                            else if (rp == "T2") { pd.AmtC = SISString.TryDec(rv); }
                            break;
                        case "FG":      //满第n件减
                            if (rp == "T1") { pd.QtyC = SISString.TryDec(rv); }
                            else if (rp == "T2") { pd.AmtP = SISString.TryDec(rv); }
                            break;
                    }
                }
                else if (Regex.IsMatch(rp, @"^G\d+$"))           //优惠分组
                {
                    // The "G" branch is reached only for rows not starting with R or T. The regex
                    // requires digits after G, so GID, GQT and GAM fall through to the gift
                    // branch. A detail with several G rows joins several groups.
                    groupId = SISString.TryInt(rv);
                    pg = sp.Groups.SingleOrDefault(g => g.GroupId == groupId);
                    if (pg == null)
                    {
                        pg = new PromotionGroup();
                        pg.GroupId = groupId;
                        sp.Groups.Add(pg);
                    }
                    pg.Details.Add(pd);

                }
                else if (rp.StartsWith("ITEM"))       //单品
                {
                    // Value is the key ComparePromotion uses to find details of other plans that
                    // cover the same item, class or brand.
                    pd.ItemNo = rv;
                    pd.Value = rv;
                }
                else if (rp.StartsWith("CLS"))       //类别
                {
                    pd.ClsNo = rv;
                    pd.Value = rv;
                }
                else if (rp.StartsWith("BRAND"))     //品牌
                {
                    pd.BrandNo = rv;
                    pd.Value = rv;
                }
                else if (rp.StartsWith("EXT"))       //范围调整
                {
                    // EXT and ONL rows here narrow the detail, not the plan.
                    pd.OutItems.Add(rv);
                }
                else if (rp.StartsWith("ONL"))       //范围调整
                {
                    pd.InItems.Add(rv);
                }
                else if (rp.StartsWith("BARCODE") ||
                         rp.StartsWith("GID") ||
                         rp.StartsWith("GQT") ||
                         rp.StartsWith("GAM") ||
                         rp.StartsWith("SAM") ||
                         rp.StartsWith("SFL"))
                {
                    pd.AddGift(rp, rv);

                }
                else if (rp.StartsWith("VLIM"))
                {
                    // A VLIM row marks the limit as per member.
                    pd.LimitTime = SISString.TryDec(rv);
                    pd.LimitForMember = true;

                }

                if (sp.RuleNo == "DD" ||
                    sp.RuleNo == "PE" ||
                    sp.RuleNo == "PS" ||
                    sp.RuleNo == "PM"
                    )
                {
                    // The reference check keeps a detail from being registered twice, since
                    // several rows map to the same detail.
                    if (!_details.Contains(pd))
                    {
                        _details.Add(pd);
                    }
                }
            }

            //检查重复活动
            if (sp.RuleNo == "DD" ||
                    sp.RuleNo == "PE" ||
                    sp.RuleNo == "PS" ||
                    sp.RuleNo == "PM"
                    )
            {
                // Compares every pair of registered details, so the cost grows with the square of
                // the count. A losing detail is removed from its plan's Details but stays in
                // _details, so it can be compared again later. Removal from this plan is applied
                // to lst, which AddDetail then assigns.
                for (j = 0; j < _details.Count; j++)
                {
                    for (k = j + 1; k < _details.Count; k++)
                    {
                        // -1 means _details[j]'s plan was confirmed earlier and 1 means
                        // _details[k]'s was; that earlier one is removed and the later-confirmed
                        // offer stays.
                        flag = ComparePromotion(_details[j], _details[k]);
                        if (flag == -1)         //_details[j]确认时间较早,删除_details[j]
                        {
                            (_details[j].Master == sp ? lst : _details[j].Master.Details).Remove(_details[j]);
                        }
                        else if (flag == 1)     //_details[k]确认时间较早,删除_details[k]
                        {
                            (_details[k].Master == sp ? lst : _details[k].Master.Details).Remove(_details[k]);
                        }
                    }
                }
            }

            return lst;
        }

        /// <summary>
        /// Returns 0 unless both details come from plans with the same special-price rule and range
        /// flag and have the same Value and the same include/exclude lists. Otherwise it orders
        /// them by plan confirm date: -1 when d1's plan is earlier, 1 when d2's is, 0 when equal.
        /// For example, two PS plans on item "A" confirmed on day 1 and day 3 return -1.
        /// </summary>
        private static int ComparePromotion(PromotionDetail d1, PromotionDetail d2)
        {
            if (d1.Master.RuleNo != "DD" &&
                    d1.Master.RuleNo != "PE" &&
                    d1.Master.RuleNo != "PS" &&
                    d1.Master.RuleNo != "PM")
            {
                return 0;
            }

            if (d1.Master.RuleNo != d2.Master.RuleNo)
            {
                return 0;
            }

            if (d1.Value != d2.Value)
            {
                return 0;
            }

            if (d1.Master.RangeFlag != d2.Master.RangeFlag)
            {
                return 0;
            }

            // Equal counts plus each of d1's entries appearing in d2 are taken as equal lists;
            // order does not matter.
            if (d1.InItems.Count != d2.InItems.Count ||
                d1.OutItems.Count != d2.OutItems.Count)
            {
                return 0;
            }


            foreach (string item1 in d1.InItems)
            {
                if (!d2.InItems.Contains(item1))
                {
                    return 0;
                }
            }

            foreach (string item2 in d1.OutItems)
            {
                if (!d2.OutItems.Contains(item2))
                {
                    return 0;
                }
            }

            if (d1.Master.ConfirmDate == d2.Master.ConfirmDate)
            {
                return 0;
            }
            else if (d1.Master.ConfirmDate < d2.Master.ConfirmDate)
            {
                return -1;
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// Range rows go to the plan's own lists, and the remaining rows merge into details. For
        /// "M" range plans and MP, every row goes to id 1. DM takes the number after R or T, so
        /// "R2" and "T2" both go to id 2. Other rules group by row_id.
        /// </summary>
        private static List<PromotionDetail> ConvertToDetailMode2(DataView dv, SalesPromotion sp)
        {
            var lst = new List<PromotionDetail>();

            string rp, rv;
            PromotionDetail pd;
            foreach (DataRowView drv in dv)
            {
                rp = SISString.TryStr(drv["rule_para"]);
                rv = SISString.TryStr(drv["rule_val"]).ToUpper();

                decimal id;

                if (rp.StartsWith("ITEM"))       //单品
                {
                    sp.ItemNos.Add(rv);
                    continue;
                }
                else if (rp.StartsWith("CLS"))       //类别
                {
                    sp.ClsNos.Add(rv);
                    continue;
                }
                else if (rp.StartsWith("BRAND"))     //品牌
                {
                    sp.BrandNos.Add(rv);
                    continue;
                }
                else if (rp.StartsWith("EXT"))       //范围调整
                {
                    sp.OutItems.Add(rv);
                    continue;
                }
                else if (rp.StartsWith("ONL"))       //范围调整
                {
                    sp.InItems.Add(rv);
                    continue;
                }
                else
                {
                    id = SISString.TryDec(drv["row_id"]);
                    if (sp.RangeFlag == "M" || sp.RuleNo == "MP")
                    {
                        id = 1m;
                    }
                    else if (sp.RuleNo == "DM")
                    {
                        // DM rows that do not start with R or T, or whose remainder is not a
                        // number, are skipped before they create a detail.
                        if (!(rp.StartsWith("R") || rp.StartsWith("T")) ||
                            !decimal.TryParse(rp.Replace("R", "").Replace("T", ""), out id))
                            continue;
                    }

                    pd = lst.SingleOrDefault(d => d.Id == id);
                    if (pd == null)
                    {
                        pd = new PromotionDetail();
                        pd.Id = id;
                        lst.Add(pd);
                    }

                }

                // pd is assigned only in the else branch above, since the range branches all
                // continue.
                if (rp.StartsWith("R"))         //优惠方式
                {
                    switch (sp.RuleNo)
                    {
                        case "DM":              //打折
                            pd.Discount = SISString.TryDec(rv); break;
                        case "MS":              //满减
                            pd.AmtB = SISString.TryDec(rv); break;
                        case "MR":              //满赠
                        case "MM":              //折扣
                            pd.AmtM = SISString.TryDec(rv); break;
                        case "MI":              //换购
                        case "MG":
                            // For MI and MG a bare "R" is the exchange price; any longer
                            // R-prefixed key is recorded as a gift.
                            if (rp == "R")
                            {
                                pd.AmtP = SISString.TryDec(rv);
                            }
                            else
                            {
                                pd.AddGift(rp, rv);
                            }
                            break;
                        case "ML":
                            // Each ML row adds a gift and then sets the quantity of the first gift
                            // in the list to 1.
                            pd.AddGift("GAM", rv);
                            pd.Gifts[0].Qty = 1m; break;
                        case "MP":
                            // For MP a bare "R" is a quantity limit, and other R keys set the
                            // discount.
                            if (rp == "R")
                                pd.LimitQty = SISString.TryDec(rv);      //数量范围限量
                            else
                                pd.Discount = SISString.TryDec(rv);                //营业员折扣额度  
                            break;
                    }
                }
                else if (rp.StartsWith("T"))    //优惠参数
                {
                    switch (sp.RuleNo)
                    {
                        case "DM":      //折数量范围
                        case "MG":      //满赠礼品
                        case "MP":      //用户提交折扣率 
                        case "MM":      //折扣
                            pd.QtyC = SISString.TryDec(rv); break;
                        case "MS":      //满减
                        case "MR":      //满赠
                        case "MI":      //换购
                        case "ML":      //低价换购
                            pd.AmtC = SISString.TryDec(rv); break;
                    }
                }
                else if (rp.StartsWith("VLIM"))
                {
                    pd.LimitTime = SISString.TryDec(rv);
                    pd.LimitForMember = true;
                }
                else if (rp.StartsWith("BARCODE") ||
                         rp.StartsWith("GID") ||
                         rp.StartsWith("GQT") ||
                         rp.StartsWith("GAM"))
                {
                    pd.AddGift(rp, rv);
                }
            }

            return lst;
        }
        #endregion

        /// <summary>
        /// Checks plans in cache order. Exists rewrites each plan's DetailDescripitons, so the
        /// returned plans carry texts for this sale line.
        /// </summary>
        public static List<SalesPromotion> GetValidPromotions(t_rm_saleflow item)
        {
            List<SalesPromotion> sps = new List<SalesPromotion>();

            SalesPromotion sp;
            for (int i = 0; i < _sp.Count; i++)
            {
                sp = _sp[i];

                if (sp.IsLoaded && CheckValidTime(sp) && sp.Exists(item))
                {
                    sps.Add(sp);
                }
            }

            return sps;
        }

        /// <summary>
        /// The week string is read Monday-first: Sunday's DayOfWeek 0 becomes -1 and maps to
        /// position 6. Empty strings or strings shorter than 7 characters fail. The check runs when
        /// Add loads the plan, not at sale time.
        /// </summary>
        private static bool CheckValidWeek(string week)
        {
            if (string.IsNullOrEmpty(week) || week.Length < 7) { return false; }

            int w = (int)DateTime.Now.DayOfWeek - 1;
            if (w == -1) { w = 6; }
            return week.Substring(w, 1) == "1";
        }

        /// <summary>
        /// Text comparison of "HH:mm:ss" values, so the stored times must use the same zero-padded
        /// form. Both ends are inclusive: 08:00:00–12:00:00 accepts 12:00:00 but not 12:00:01.
        /// </summary>
        private static bool CheckValidTime(SalesPromotion sp)
        {
            if (!sp.IsTimeLimited) { return true; }


            string time = DateTime.Now.ToString("HH:mm:ss");
            if (time.CompareTo(sp.BeginTime) < 0 || time.CompareTo(sp.EndTime) > 0)
            {
                return false;
            }

            return true;
        }
    }
}
