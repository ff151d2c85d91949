/*
 * Computes the promotions for a POS sale whose lines live in the shared OperState. It loads
 * promotion plan rows for the items on the sale through PromoteBll, drops plans whose member-day
 * rule does not hold today, and applies the rest to the sale lines through PromotionHelper.
 * SaleQtyInPLU handles the item-level price rules DD, PT, PS and PM and keeps the matched plans in
 * _lstPlanMaster. FullAmtTOT re-runs the item rules in their limited variants, then evaluates
 * whole-order plans chosen by a dialog or by PromoteSel, and gathers the resulting coupon and
 * stored-value grants into _listGift and _listSave. SetGiftVaildDay and SetSaveVaildDay date those
 * grants, so they belong after FullAmtTOT; FullAmtTOT empties both lists at the start of its
 * whole-order phase, which drops anything DoSend appended before it.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using PubConsole.BLL;

#endregion

namespace PubConsole
{
    /// <summary>
    /// Holds the promotion state of one sale: the item plan rows found so far, the grants from the
    /// last whole-order calculation and the random-code result. Each instance works against the
    /// single OperState passed to its constructor, so every sale line, member record and sale mode
    /// read below comes from that caller-owned object.
    /// </summary>
    public class OperBll
    {
        private CertificateBll_Pos _certificatebll = new CertificateBll_Pos();
        /// <summary>
        /// Item lookup used only when DoSend turns gift rows into sale lines. Its two flags come
        /// from PromotionHelper, while the PromoteBll built in the constructor takes its
        /// local-query flag from the context parameters instead.
        /// </summary>
        private ItemBll _itemBll = new ItemBll(PromotionHelper.IsItemQLocal, PromotionHelper.IsShowColorSize);
        /// <summary>
        /// Receives a new empty list each time DoSend runs past its gift message step.
        /// </summary>
        private List<t_rm_gift_certificate> ListCertificate;
        /// <summary>
        /// Replaced by the constructor argument, so the default instance created here is never the
        /// one read.
        /// </summary>
        private OperState _optState = new OperState();
        private SpContext spCont;
        private PromoteBll _promoteBll;
        /// <summary>
        /// Item-level plan rows. They stay null until a SaleQtyInPLU or FullAmtTOT call creates the
        /// list. The incremental paths merge into it; the full SaleQtyInPLU recompute and every
        /// member-day filter assign a new list object. A reference taken from lstPlanMaster earlier
        /// can therefore stop being the live list.
        /// </summary>
        private List<t_rm_plan_master> _lstPlanMaster; //整单及部分商品促销条件
        private readonly CertificateBll_Pos _giftBll = new CertificateBll_Pos();
        /// <summary>
        /// Coupon grants gathered by DoSend and by the whole-order phase of FullAmtTOT, which
        /// clears the list before filling it. SetGiftVaildDay then adds their dates and type names.
        /// </summary>
        private List<t_rm_plan_gift> _listGift = new List<t_rm_plan_gift>();
        /// <summary>
        /// Stored-value grants from whole-order plans applied through the promotion dialog. The
        /// list is cleared together with _listGift and dated by SetSaveVaildDay.
        /// </summary>
        private List<t_rm_plan_save> _listSave = new List<t_rm_plan_save>();

        /// <summary>
        /// Takes the shared operation state and reads the global context once. spCont is held for
        /// the object's lifetime, though several methods below call SpContext.GetMcContext() again
        /// instead of using it.
        /// </summary>
        public OperBll(OperState OptObj)
        {
            this._optState = OptObj;
            spCont = SpContext.GetMcContext();
            _promoteBll = new PromoteBll(spCont.SParam.IsItemQLocal);
        }

        //促销随机码
        public PromRnInfo randInfo;
        /// <summary>
        /// These properties hand out the current list objects themselves, so a caller that adds to
        /// or clears them changes this object's state.
        /// </summary>
        public List<t_rm_plan_master> lstPlanMaster { get { return _lstPlanMaster; } }
        public List<t_rm_plan_gift> listGift { get { return _listGift; } }
        public List<t_rm_plan_save> listSave { get { return _listSave; } }

        /// <summary>
        /// 累积送券(S2)
        /// </summary>
        /// <returns></returns>
        public bool AccumulateSend_S2(FrmAccumulateSend frm)
        {
            // Passes the form's store number, chosen gifts, FQ entries and gift lines straight to
            // DoSend, so the form must already hold its filled lists, as it does after DisposalFQ
            // sees OK.
            return DoSend(frm.StockNo, frm.ListSelectedGiftsInfo, frm.ListFQItemsInfo, frm.ListGiftsInfo);
        }

        /// <summary>
        /// Records chosen coupon gifts and adds gift goods as zero-priced sale lines. Selected
        /// gifts are appended to _listGift without clearing it first, get their type names from one
        /// batched lookup, and are listed in a message when popup selection is on. The call returns
        /// false, adding no sale line, when the FQ list is null or any entry lacks a PlanNo, but
        /// the gifts already appended stay in _listGift. Otherwise each gift line becomes an "fq"
        /// line on _optState.ListSaleFlow and the result is true.
        /// </summary>
        public bool DoSend(string stockNo, List<t_rm_plan_gift> ListSelectedGiftsInfo,
                                 List<t_rm_vip_fq> ListFQItemsInfo, List<t_rm_saleflow> ListGiftsInfo)
        {
            foreach (var gift in ListSelectedGiftsInfo)
            {
                _listGift.Add(gift);
            }
            // 返回赠券信息供卷打印
            if (ListSelectedGiftsInfo != null &&
                ListSelectedGiftsInfo.Count > 0)
            {
                StringBuilder msg = new StringBuilder();

                // Distinct type ids keep the lookup to one query: three gifts of two types ask for
                // two ids once.
                var lstTypes = _giftBll.GetGiftTypes(ListSelectedGiftsInfo.Select(gift => gift.Type).Distinct().ToArray());
                // A null lookup result is treated as no names found, so every gift then gets an
                // empty TypeName rather than failing.
                if (lstTypes == null) lstTypes = new List<t_rm_gift_type>();
                msg.AppendLine("当前销售额可以赠送：");
                foreach (var gift in ListSelectedGiftsInfo)
                {
                    var typename = lstTypes.FirstOrDefault(gType => gType.gift_type_id == gift.Type);
                    gift.TypeName = typename == null ? "" : typename.gift_type_name;
                    msg.AppendLine(string.Format("礼券类别[{0}]{1}，面值[{2:N2}]，[{3:N2}]张",
                        gift.Type, gift.TypeName, gift.Value, gift.Qty));
                }

                // The message appears only with the popup-selection setting on; otherwise the
                // gifts are recorded without any prompt.
                if (spCont.SParam.is_PopSel)
                {
                    MsgBox.Show(msg.ToString());
                }
            }

            // Recreated empty on every call before the validation below.
            ListCertificate = new List<t_rm_gift_certificate>(); //生成的礼券信息
            //订单录单成功，生成购买赠送的礼券记录
            if (ListFQItemsInfo == null)
            {
                return false;
            }

            // One FQ entry without a plan number fails the whole call before any gift line is
            // built, so the sale never receives a partial set of gift lines.
            foreach (var item in ListFQItemsInfo)
            {
                if (string.IsNullOrEmpty(item.PlanNo))
                {
                    return false;
                }
            }

            t_rm_saleflow saleflow = null;
            t_rm_vip_fq f = null;



            // One sale line per entry in ListGiftsInfo; the FQ entries are consulted only for the
            // memo text.
            foreach (var giftFlow in ListGiftsInfo)
            {
                // Fetches item data for the store at the gift's quantity; the returned row is then
                // overwritten field by field so that it counts as a gift.
                saleflow = _itemBll.GetItemInfo(stockNo, giftFlow.item_no, giftFlow.sale_qnty, false, null);
                // sell_way "C" marks gift lines. The promotion loops in this class skip "C" lines
                // when collecting items, and SumItem never merges one away.
                saleflow.sell_way = "C";
                saleflow.sale_price = 0;
                saleflow.branch_no = spCont.SParam.BranchNo;
                saleflow.sale_money = 0; //不产生应收     
                // With sale_price forced to 0 the whole shelf value becomes the preference amount,
                // rounded half away from zero to cents. Source price 3.335 times quantity 3 gives
                // 10.005, stored as 10.01.
                saleflow.pref_amt = Math.Round((saleflow.source_price - saleflow.sale_price) * saleflow.sale_qnty, 2, MidpointRounding.AwayFromZero);
                saleflow.plan_no = giftFlow.plan_no;
                // "fq" tags the line as an accumulated-purchase gift. FullAmtTOT's card-limit pass
                // looks only at lines whose spec_flag is empty, so these lines stay out of it.
                saleflow.spec_flag = "fq";
                //salerflow.plan_no关联优惠计划ListFQItemsInfo
                f = ListFQItemsInfo.Find(f1 => f1.GiftNo == giftFlow.item_no);
                // Memo holds the coupon type name, the bracketed code and the bought quantity, for
                // example "TypeA[T01]3".
                saleflow.memo = string.Format("{0}[{1}]{2}", f.icb_type_name, f.icb_no, f.BuyQty);
                // Appended to the shared sale list itself, which is how the caller sees the gift
                // lines; the method returns only a success flag.
                _optState.ListSaleFlow.Add(saleflow);
            }
            return true;
        }

        /// <summary>
        /// 构造促销买满赠券相关模型（获取券类别名称）
        /// </summary>
        /// <returns></returns>
        private bool SetGiftModel()
        {
            return true;
        }

        /// <summary>
        /// Fills begin and end dates and any missing type names on every gift in _listGift, so it
        /// must run after that list is filled. VaildDayMode reads "mode$value": mode "0" means a
        /// day count relative to now, and any other mode means an explicit "begin#end" pair. Type
        /// names come from the server through GCommonBll when connected, otherwise from a local
        /// CertificateBll_Pos. Any failure is rethrown as a new exception that carries only the
        /// prefixed message of the original.
        /// </summary>
        public bool SetGiftVaildDay()
        {
            try
            {
                CertificateBll_Pos _certificatebll = null;
                GCommonBll gBll = null;
                // Exactly one of the two lookups is created, and the name branch further down
                // picks whichever one is non-null.
                if (spCont.SParam.SGConn.IsConnectServer)
                {
                    gBll = new GCommonBll(spCont.SParam.dbHelper);
                }
                else
                {
                    _certificatebll = new CertificateBll_Pos();
                }

                // Read once, so every gift handled in one call shares the same reference time.
                DateTime currDate = DateTime.Now;
                List<t_rm_gift_type> lstGiftTypes = new List<t_rm_gift_type>();
                foreach (var gift in _listGift)
                {
                    if (!string.IsNullOrEmpty(gift.VaildDayMode))
                    {
                        // The mode text needs a '$'. Without it the array has one element, reading
                        // validDayArr[1] throws, and the call ends in the wrapped exception.
                        List<string> validDayArr = gift.VaildDayMode.Split('$').ToList();
                        if (validDayArr[0].Equals("0"))
                        {
                            DateTime begin_date = currDate;
                            // Start_Day moves the first valid day forward; zero or a negative
                            // value starts today.
                            if (gift.Start_Day > 0)
                            {
                                //设置起始时间
                                begin_date = begin_date.AddDays(gift.Start_Day.TryInt());
                            }
                            // The begin time is cut back to midnight whatever the current time is.
                            gift.begin_date = new DateTime(begin_date.Year, begin_date.Month, begin_date.Day,0,0,0);

                            //设置结束时间
                            DateTime dt2 = begin_date.AddDays(validDayArr[1].TryInt() - 1);
                            gift.end_date = new DateTime(dt2.Year, dt2.Month, dt2.Day,23,59,59);
                        }
                        else
                        {
                            // Explicit mode expects "begin#end". The begin keeps whatever time its
                            // text parses to, while the end is stretched to the last second of its
                            // day.
                            gift.begin_date = validDayArr[1].Split('#')[0].TryDateTime();
                            // Reading .Value on an end text that does not parse throws
                            // InvalidOperationException, which surfaces through the wrapper at the
                            // bottom.
                            DateTime dt1 = validDayArr[1].Split('#')[1].TryDateTime().Value;
                            gift.end_date = new DateTime(dt1.Year, dt1.Month, dt1.Day, 23, 59, 59);
                        }

                    }

                    // Names already set, for example by DoSend, are kept. Only an empty name
                    // triggers a lookup, and the lookup runs once for each such gift.
                    if (string.IsNullOrEmpty(gift.TypeName))
                    {
                        if (gBll != null)
                        {
                            ListParams lstParam = new ListParams();
                            // Prefix match on the type id. When several types share the prefix,
                            // the name comes from whichever row the query returns first.
                            lstParam.Add("gift_type", ComparOperators.Like, ParamDataType.String, gift.Type + "%");
                            DataTable dt = gBll.GetGiftType(lstParam);
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                gift.TypeName = dt.Rows[0]["gift_type_name"].TryStr();
                            }

                        }
                        else if (_certificatebll != null)
                        {
                            // Exact-id lookup: an unknown type leaves TypeName empty.
                            lstGiftTypes = _certificatebll.GetGiftTypes(new[] { gift.Type });
                            if (lstGiftTypes == null) lstGiftTypes = new List<t_rm_gift_type>();
                            var typename = lstGiftTypes.FirstOrDefault(gType => gType.gift_type_id == gift.Type);
                            gift.TypeName = typename == null ? "" : typename.gift_type_name;


                        }



                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // The wrapper keeps only the message text of the caught exception under a fixed
                // prefix.
                throw new Exception("构造促销买满赠券相关模型出错：" + ex.Message);
            }
        }

        /// <summary>
        /// Dates every stored-value grant in _listSave with the same "mode$value" layout as gifts,
        /// but without a start offset. For the product ids in the fixed list it also unpacks extra
        /// '#' fields into is_Specsav, limit_type, check_cls and pay_rate. Relative mode begins at
        /// the current time, not at midnight. Failures are rethrown under the same prefix as the
        /// gift version.
        /// </summary>
        public bool SetSaveVaildDay()
        {
            try
            {
                // Shared reference time for the whole list.
                DateTime currDate = DateTime.Now;               
                foreach (var save in _listSave)
                {
                    if (!string.IsNullOrEmpty(save.VaildDayMode))
                    {
                        List<string> validDayArr = save.VaildDayMode.Split('$').ToList();
                        // Split before the branch, so both modes need a '$' followed by a value.
                        List<string> dateArr= validDayArr[1].Split('#').ToList();
                        if (validDayArr[0].Equals("0"))
                        {                           
                            save.begin_date = currDate;
                            // Substring test of the lowercased product id against the fixed list.
                            // In this branch the value reads
                            // "days#is_Specsav#limit_type#check_cls#pay_rate", and the fields at
                            // indexes 1 to 4 are read, so all five must be present.
                            if ("/issabmyv7/62/isszmv10/48/".IndexOf(spCont.SParam.ProductId.ToLower()) >= 0 &&
                                 dateArr.Count > 1)
                            {
                                // Only the first field is the day count: "30#..." ends 29 days
                                // after today at 23:59:59.
                                DateTime dt2 = currDate.AddDays(dateArr[0].TryInt() - 1);
                                save.end_date = new DateTime(dt2.Year, dt2.Month, dt2.Day, 23, 59, 59);
                                // Extra attributes are taken straight from the fields after the
                                // day count, in the fixed order listed above.
                                save.is_Specsav =validDayArr[1].Split('#')[1].Str2Str();
                                save.limit_type =validDayArr[1].Split('#')[2].Str2Str();
                                save.check_cls = validDayArr[1].Split('#')[3].Str2Str();
                                save.pay_rate = validDayArr[1].Split('#')[4].TryDec();
                            }
                            else
                            {
                                // Without the extra fields the whole value is the day count, so
                                // "7" ends six days from today at 23:59:59.
                                DateTime dt2 = currDate.AddDays(validDayArr[1].TryInt() - 1);
                                save.end_date = new DateTime(dt2.Year, dt2.Month, dt2.Day, 23, 59, 59);
                            }
                        }
                        else
                        {
                            // Explicit mode expects "begin#end", and for listed products four more
                            // fields at indexes 2 to 5.
                            LogWriter.WriteLog("SetSaveVaildDay4:" + validDayArr[1], false);
                            // The begin keeps the time its text parses to; only the end is
                            // stretched to 23:59:59.
                            save.begin_date = dateArr[0].TryDateTime();
                            DateTime dt1 = dateArr[1].TryDateTime().Value;
                            save.end_date = new DateTime(dt1.Year, dt1.Month, dt1.Day,23,59,59);
                            // A count above 2 means at least one field follows the dates; indexes
                            // up to 5 are then read.
                            if ("/issabmyv7/62/isszmv10/48/".IndexOf(spCont.SParam.ProductId.ToLower()) >= 0 && dateArr.Count > 2)
                            {
                                save.is_Specsav = validDayArr[1].Split('#')[2].Str2Str();
                                save.limit_type = validDayArr[1].Split('#')[3].Str2Str();
                                save.check_cls = validDayArr[1].Split('#')[4].Str2Str();
                                save.pay_rate = validDayArr[1].Split('#')[5].TryDec();
                            }
                        }

                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                throw new Exception("构造促销买满赠券相关模型出错：" + ex.Message);
            }
        }

        /// <summary>
        /// 数量、打折、每满减等计算促销结果
        /// </summary>
        /// <param name="listSaleFlow">商品销售分录对象</param>
        /// <param name="planRow">促销行对象</param>
        /// <returns></returns>
        //执行计划
        public bool SaleQtyInPLU(string stockNo, List<t_rm_saleflow> listSaleFlow, t_rm_saleflow saleflow,
                                  bool isPlu, bool isNew, string is_vip_plus = "0") //是否新增商品
        {
            //根据变动商品规则重新查询生成(商品满折累计算法分两部分处理)
            //part1: 输入商品后重新生成计划            
            LogWriter.WriteLog("进入函数(SaleQtyInPLU)", true);
            // Incremental pass after one line is entered. With isPlu set, it decides whether the
            // cached plans must be re-read. It then fetches plans for the entered item, unless a
            // cached item-range plan already targets it, and merges the new rows. Next come the
            // member-day filter and the item rules DD, PT, PS and PM over every distinct item on
            // the sale. It returns false when no plan remains and true once the rule loop has run,
            // whether or not any rule matched.
            bool vipPlus = false;
            var cardType = string.Empty;
            // cardType and card_no stay empty for non-member sales, so the plan queries and rule
            // runs below get no member data.
            var card_no = string.Empty; //crm2


            if (_lstPlanMaster == null)
            {
                _lstPlanMaster = new List<t_rm_plan_master>();
            }

            // With isPlu false nothing is fetched; only the cached plans are filtered and applied.
            if (isPlu) //插入热敏->全部重算已有促销结果
            {
                // In a sale that carries return-by-sheet info, a re-read is forced only when the
                // first positive line appears; other sales force it on every entry.
                if (_optState.CurSaleWay == PosSaleWay.Sale && _optState.RetInfo != null && _optState.RetInfo.IsReturnBySheet)
                {
                    // Counts lines with positive quantity. A first bought item of quantity 2 next
                    // to returned negative lines gives 1 and triggers the re-read.
                    if (listSaleFlow.Count(s => s.sale_qnty > 0) == 1)
                    {
                        _optState.IsReRead = true;
                    }
                }
                else
                {
                    _optState.IsReRead = true;
                }

                // A re-read drops every cached plan, so the fetch below starts from nothing.
                if (_optState.IsReRead && _lstPlanMaster != null)
                {
                    _lstPlanMaster.Clear();
                }
                // Passed to GetPromoteMaster: 1 when plans are being re-read, 2 for an ordinary
                // addition to the cached set.
                var sheetflag = _optState.IsReRead ? 1 : 2; //1促销物料或者会员数据改变

                if (_optState.VipSaleState) //c会员销售
                {
                    cardType = _optState.VipInfo.card_type;
                    card_no = _optState.VipInfo.card_id;
                    // Member sale_way "1" turns on vipPlus, which is passed to ExecResultOfPLU in
                    // the rule loop.
                    if (_optState.VipInfo.sale_way == "1")
                    {
                        vipPlus = true;
                    }
                }

                bool hasCurItem = false;

                if (_lstPlanMaster != null && _lstPlanMaster.Count > 0)
                {

                    // Case-insensitive match of Buy_Item against the entered item among range "I"
                    // plans. When one is found, the cache already covers this item and no query is
                    // made.
                    if (_lstPlanMaster.Exists(a => a.range_flag.Equals("I") && a.Buy_Item.ToUpper().Equals(saleflow.item_no.ToUpper())))
                    {
                        hasCurItem = true;
                    }
                }

                // Only the entered line's item, class, brand and supplier are sent.
                if (!hasCurItem)
                {
                    var lstItem = new List<t_bd_item_info>();
                    var info = new t_bd_item_info();
                    info.item_no = saleflow.item_no;
                    info.item_clsno = saleflow.item_clsno;
                    info.item_brand = saleflow.item_brand;
                    info.main_supcust = saleflow.sup_no;
                    lstItem.Add(info);
                    //根据录入商品获取单品促销主表信息
                    DataTable dt = _promoteBll.GetPromoteMaster(lstItem, cardType, stockNo, "0", sheetflag, card_no);
                    // Cleared right after the fetch, so the next entry does not re-read unless the
                    // tests above set it again.
                    _optState.IsReRead = false;

                    //根据促销主表获取计划信息
                    var lstTemp = _promoteBll.GetPlanMaster(dt, "0", stockNo, _lstPlanMaster);
                    if (lstTemp != null)
                    {
                        foreach (var planMaster in lstTemp)
                        {
                            // A plan row is identified by plan_no plus row_id. Rows already cached
                            // are skipped, so entering the same item twice does not grow the list.
                            if (!_lstPlanMaster.Exists(a => a.plan_no.Equals(planMaster.plan_no) && a.row_id.Equals(planMaster.row_id)))
                            {
                                _lstPlanMaster.Add(planMaster);
                            }
                        }
                    }

                }
            }
            //增加会员日促销规则
            if (_lstPlanMaster != null && _lstPlanMaster.Count > 0 && _promoteBll.IsColumnExists("t_pub_plan_master", "is_vip_day"))
            {
                try
                {
                    // Builds the IN-list text for GetVipDay with single quotes doubled. Plans A1
                    // and B'2 become 'A1','B''2', and a null plan number becomes ''.
                    string whereInPlan = "'" + string.Join("','", _lstPlanMaster.Select(a => (a.plan_no ?? string.Empty).Replace("'", "''"))) + "'";
                    List<t_pub_vip_day> lstVipDay = _promoteBll.GetVipDay(whereInPlan);
                    LogWriter.WriteLog("进入会员日规则！待计算促销条数：" + lstVipDay.Count, false);
                    // The filter applies only when some member-day rows come back, and then a plan
                    // survives only if it has a row. With is_vip_day, it survives when today's day
                    // number is in the comma list ("1,15" keeps it on the 1st and 15th) or the
                    // list is blank. With is_spec_day, the birthday (type "0") or the join date
                    // must share today's day (valid type "0") or month; no member info keeps the
                    // plan, and a missing date drops it. A row with neither flag keeps it.
                    if (lstVipDay != null && lstVipDay.Count > 0)
                    {
                        var lstTemp = new List<t_rm_plan_master>();
                        foreach (var item in _lstPlanMaster)
                        {
                            var vipday = lstVipDay.Where(a => a.plan_no == item.plan_no).FirstOrDefault();
                            if (vipday != null && !string.IsNullOrWhiteSpace(vipday.plan_no))
                            {

                                LogWriter.WriteLog("当前会员日规则：" + Newtonsoft.Json.JsonConvert.SerializeObject(vipday), false);
                                if (vipday.is_vip_day)
                                {
                                    if (!string.IsNullOrWhiteSpace(vipday.vip_day_list))
                                    {
                                        string[] lstDay = vipday.vip_day_list.Split(',');
                                        string curDay = DateTime.Now.Day.ToString();
                                        if (Array.IndexOf(lstDay, curDay) >= 0)
                                        {
                                            lstTemp.Add(item);
                                        }
                                    }
                                    else
                                    {
                                        lstTemp.Add(item);
                                    }
                                }
                                else if (vipday.is_spec_day)
                                {
                                    if (_optState.VipInfo != null)
                                    {
                                        DateTime? spec_day = null;
                                        if (vipday.spec_day_type == "0")
                                        {
                                            spec_day = _optState.VipInfo.birthday;
                                        }
                                        else
                                        {
                                            spec_day = _optState.VipInfo.vip_start_date;
                                        }
                                        if (spec_day.HasValue)
                                        {
                                            if (vipday.spec_valid_type == "0")
                                            {
                                                if (spec_day.Value.Day == DateTime.Now.Day)
                                                {
                                                    lstTemp.Add(item);
                                                }
                                            }
                                            else
                                            {
                                                if (spec_day.Value.Month == DateTime.Now.Month)
                                                {
                                                    lstTemp.Add(item);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        lstTemp.Add(item);
                                    }
                                }
                                else
                                {
                                    lstTemp.Add(item);
                                }
                            }
                        }
                        // The filtered list replaces the field, so dropped plans stay gone for
                        // later incremental calls until a fetch returns them.
                        _lstPlanMaster = lstTemp;
                        LogWriter.WriteLog("会员日规则处理完成：剩余促销条数：" + lstTemp.Count, false);
                    }
                }
                catch (Exception ex)
                {
                    // Any error in the filter is logged and leaves the plan list as it was before
                    // the filter started.
                    LogWriter.WriteLog("会员日规则异常：" + ex.Message, false);
                    LogWriter.WriteErrLog(ex);
                }
            }


            //增加会员日促销规则 end

            LogWriter.WriteLog("获取促销信息", false);
            // Reads the same field through its property; it catches an empty result of the
            // member-day filter as well as an empty fetch.
            if (lstPlanMaster == null || lstPlanMaster.Count <= 0)
            {
                return false;
            }

            //part2: 最新商品记录(自动重算已有促销结果)
            var rules = new List<string>();
            rules.Add("DD"); //DDMY
            rules.Add("PT"); //指定商品促销(其他)
            rules.Add("PS"); //指定客户商品促销
            rules.Add("PM"); //输入会员刷卡促销
            // Returns run DD only, plus PS and PM when PosReturnTj is set; PT never applies in
            // return mode.
            if (_optState.CurSaleWay == PosSaleWay.Return)
            {
                rules = new List<string>();
                rules.Add("DD"); //DDMY
                if (spCont.SParam.PosReturnTj)
                {
                    rules.Add("PS"); //指定客户商品促销
                    rules.Add("PM"); //输入会员刷卡促销
                }
            }

            var lstSaleFlowTemp = new List<t_rm_saleflow>();
            foreach (var saleflowTemp in listSaleFlow)
            {
                // Gift lines and temp_dram_flag "1" lines drive nothing. The first line of each
                // item number is the one cloned, so two lines of item A give one pass for A.
                if (saleflowTemp.sell_way != "C" && saleflowTemp.temp_dram_flag != "1")
                {
                    if (!lstSaleFlowTemp.Exists(a => a.item_no.Equals(saleflowTemp.item_no)))
                    {
                        var t_saleflow = saleflowTemp.Clone() as t_rm_saleflow;
                        lstSaleFlowTemp.Add(t_saleflow);
                    }
                }
            }


            //会员每日优惠
            DataTable psPrice = null;
            // The daily member price table is read only when a DD plan not flagged VipNew_Flag "1"
            // exists. The store number goes into the branch parameter, and the current time as
            // HH:mm:ss.
            var queryPlan = lstPlanMaster.FindAll(a => a.rule_no == "DD" && a.VipNew_Flag != "1");
            if (queryPlan != null && queryPlan.Count > 0)
            {
                var time = DateTime.Now.ToString("HH:mm:ss");
                psPrice = GetPSPrice2(stockNo, string.Empty, time, cardType, lstSaleFlowTemp);
            }

            foreach (var gp in lstSaleFlowTemp)
            {
                foreach (var ruleNo in rules)
                {
                    List<t_rm_plan_master> lstL3 = new List<t_rm_plan_master>();
                    // These filters pick the unlimited variants: PS or PM without ItemHasLimit, PT
                    // with vip_limit zero or less, and DD not flagged VipNew_Flag "1".
                    // FullAmtTOT's first phase picks the opposite variants, so any PS, PM, PT or
                    // DD plan falls into exactly one of the two sets, except Plusonly DD plans,
                    // which both skip unless is_vip_plus is "1".
                    if (ruleNo == "PS" || ruleNo == "PM")
                    {
                        lstL3 = lstPlanMaster.FindAll(a => a.rule_no == ruleNo && !a.ItemHasLimit);
                    }
                    else if (ruleNo == "PT")
                    {
                        // 在商品促销和会员促销中，如果一个商品设置多个会员促销价格，则根据会员限价，自动匹配商品促销价格
                        lstL3 = lstPlanMaster.FindAll(a => a.rule_no == ruleNo && a.vip_limit <= 0);
                    }
                    else if (ruleNo == "DD")
                    {
                        lstL3 = lstPlanMaster.FindAll(a => a.rule_no == ruleNo && a.VipNew_Flag != "1" && (a.Plusonly != "1" || (a.Plusonly == "1" && is_vip_plus == "1")));
                    }
                    else
                    {
                        lstL3 = lstPlanMaster.FindAll(a => a.rule_no == ruleNo);
                    }

                    if (lstL3 != null && lstL3.Count > 0)
                    {
                        //按单退货不参与PS PM促销
                        if (!((ruleNo == "PS" || ruleNo == "PM" || ruleNo == "DD") && spCont.SParam.PosNoChangeitem && _optState.CurSaleWay == PosSaleWay.Sale && _optState.RetInfo != null && _optState.RetInfo.IsReturnBySheet))
                        {
                            // Each call gets the whole sale list and one driving row; only this
                            // pass and the full recompute send the member-plus flag and the daily
                            // price table.
                            PromotionHelper.ExecResultOfPLU(stockNo, listSaleFlow, lstL3, ruleNo, gp, card_no, spCont.SParam.IsSumItem, cardType, vipPlus, psPrice);

                            LogWriter.WriteLog("计算促销[" + ruleNo + "][" + gp.item_no + "]", false);
                        }

                    }
                }
            }
            LogWriter.WriteLog("退出函数(SaleQtyInPLU)", true);
            return true;
        }


        /// <summary>
        /// 数量、打折、每满减等计算促销结果
        /// </summary>
        /// <param name="listSaleFlow">商品销售分录对象</param>
        /// <param name="planRow">促销行对象</param>
        /// <returns></returns>
        public bool FullAmtTOT(string stockNo, List<t_rm_saleflow> listSaleFlow, string flag, string is_vip_plus = "0")
        {
            //商品满全场促销          
            //促销主表信息
            LogWriter.WriteLog("FullAmtTOT-1", true);

            // Full promotion calculation in two phases. With flag empty or "U", phase one reloads
            // item plans for every item line and filters them by member day; in sale mode it also
            // applies the limited item rules plus DQ, PE and PQ. Flag "U" then merges duplicate
            // lines and returns true. Any other flag starts at phase two: grants are cleared; PE
            // totals, PG gifts, DM prices and FQ marks are applied; whole-order plans are loaded
            // and the selected ones are applied. It returns false when no whole-order plan
            // survives.
            var cardType = string.Empty;
            var card_no = string.Empty; //crm2
            // "0" until the first DD or PE rule sorts the sale list, then "1", so that sort
            // happens at most once per call.
            var exec = "0";
            if (_optState.VipSaleState)
            {
                cardType = _optState.VipInfo.card_type;
                card_no = _optState.VipInfo.card_id;
            }

            if (_lstPlanMaster == null)
            {
                _lstPlanMaster = new List<t_rm_plan_master>();
            }

            //流水单第一次计算
            if (string.IsNullOrEmpty(flag) || flag.ToUpper() == "U")
            {
                // Phase one: plans for every line are merged into the cache rather than rebuilt.
                LogWriter.WriteLog("FullAmtTOT-2", true);

                #region 1.订单录入时进来再次读取计划信息

                var lstItem = new List<t_bd_item_info>();
                foreach (var saleflow in listSaleFlow)
                {
                    bool hasCurItem = false;

                    if (_lstPlanMaster != null && _lstPlanMaster.Count > 0)
                    {

                        if (_lstPlanMaster.Exists(a => a.range_flag.Equals("I") && a.Buy_Item.ToUpper().Equals(saleflow.item_no.ToUpper())))
                        {
                            hasCurItem = true;
                        }
                    }

                    if (!hasCurItem)
                    {
                        // Each item number is queried once. Unlike the whole-order query list
                        // further down, class, brand and supplier are always sent in full.
                        if (!lstItem.Exists(a => a.item_no.Equals(saleflow.item_no)))
                        {
                            var info = new t_bd_item_info();
                            info.item_no = saleflow.item_no;
                            info.item_clsno = saleflow.item_clsno;
                            info.item_brand = saleflow.item_brand;
                            info.main_supcust = saleflow.sup_no;
                            lstItem.Add(info);
                        }
                    }
                }
                // Always 1 on this path, whereas the incremental pass can send 2.
                int sheetflag = 1; //1,订单录入属于促销初始化
                if (lstItem.Count > 0)
                {
                    //根据录入商品获取单品促销主表信息
                    DataTable dt = _promoteBll.GetPromoteMaster(lstItem, cardType, stockNo,
                       "0", sheetflag, card_no);
                    _optState.IsReRead = false;

                    //根据促销主表获取计划信息
                    var lstTemp = _promoteBll.GetPlanMaster(dt, "0", stockNo, _lstPlanMaster);
                    if (lstTemp != null)
                    {
                        foreach (var planMaster in lstTemp)
                        {
                            if (!_lstPlanMaster.Exists(a => a.plan_no.Equals(planMaster.plan_no) && a.row_id.Equals(planMaster.row_id)))
                            {
                                _lstPlanMaster.Add(planMaster);
                            }
                        }
                    }
                }
                //增加会员日促销规则
                if (_lstPlanMaster != null && _lstPlanMaster.Count > 0 && _promoteBll.IsColumnExists("t_pub_plan_master", "is_vip_day"))
                {
                    // Same plan-row member-day filter as in the incremental SaleQtyInPLU, with the
                    // same fallback of keeping the unfiltered list on any error.
                    try
                    {
                        string whereInPlan = "'" + string.Join("','", _lstPlanMaster.Select(a => (a.plan_no ?? string.Empty).Replace("'", "''"))) + "'";
                        List<t_pub_vip_day> lstVipDay = _promoteBll.GetVipDay(whereInPlan);
                        LogWriter.WriteLog("进入会员日规则！待计算促销条数：" + lstVipDay.Count, false);
                        if (lstVipDay != null && lstVipDay.Count > 0)
                        {
                            var lstTemp = new List<t_rm_plan_master>();
                            foreach (var item in _lstPlanMaster)
                            {
                                var vipday = lstVipDay.Where(a => a.plan_no == item.plan_no).FirstOrDefault();
                                if (vipday != null && !string.IsNullOrWhiteSpace(vipday.plan_no))
                                {
                                    LogWriter.WriteLog("当前会员日规则：" + Newtonsoft.Json.JsonConvert.SerializeObject(vipday), false);
                                    if (vipday.is_vip_day)
                                    {
                                        if (!string.IsNullOrWhiteSpace(vipday.vip_day_list))
                                        {
                                            string[] lstDay = vipday.vip_day_list.Split(',');
                                            string curDay = DateTime.Now.Day.ToString();
                                            if (Array.IndexOf(lstDay, curDay) >= 0)
                                            {
                                                lstTemp.Add(item);
                                            }
                                        }
                                        else
                                        {
                                            lstTemp.Add(item);
                                        }
                                    }
                                    else if (vipday.is_spec_day)
                                    {
                                        if (_optState.VipInfo != null)
                                        {
                                            DateTime? spec_day = null;
                                            if (vipday.spec_day_type == "0")
                                            {
                                                spec_day = _optState.VipInfo.birthday;
                                            }
                                            else
                                            {
                                                spec_day = _optState.VipInfo.vip_start_date;
                                            }
                                            if (spec_day.HasValue)
                                            {
                                                if (vipday.spec_valid_type == "0")
                                                {
                                                    if (spec_day.Value.Day == DateTime.Now.Day)
                                                    {
                                                        lstTemp.Add(item);
                                                    }
                                                }
                                                else
                                                {
                                                    if (spec_day.Value.Month == DateTime.Now.Month)
                                                    {
                                                        lstTemp.Add(item);
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            lstTemp.Add(item);
                                        }
                                    }
                                    else
                                    {
                                        lstTemp.Add(item);
                                    }
                                }
                            }
                            _lstPlanMaster = lstTemp;
                            LogWriter.WriteLog("会员日规则处理完成：剩余促销条数：" + lstTemp.Count, false);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogWriter.WriteLog("会员日规则异常：" + ex.Message, false);
                        LogWriter.WriteErrLog(ex);
                    }
                }
                #endregion

                #region 2.执行计划规则(金额促销)
                LogWriter.WriteLog("FullAmtTOT-3", true);

                if (lstPlanMaster != null && lstPlanMaster.Count > 0)
                {
                    // Returns skip this whole rule pass; they get only the reload and filter above
                    // and, for "U", the merge below.
                    if (_optState.CurSaleWay == PosSaleWay.Sale) //退货金额不加活动
                    {
                        var rules = new List<string>();
                        rules.Add("DQ");
                        rules.Add("PE");
                        rules.Add("PQ"); //指定商品满金额减金额
                        rules.Add("PT");
                        rules.Add("PS");
                        rules.Add("PM");
                        rules.Add("DD"); //DDMY
                        var lstSaleFlowTemp = new List<t_rm_saleflow>();
                        foreach (var saleflowTemp in listSaleFlow)
                        {
                            if (saleflowTemp.sell_way != "C" && saleflowTemp.temp_dram_flag != "1")
                            {
                                if (!lstSaleFlowTemp.Exists(a => a.item_no.Equals(saleflowTemp.item_no)))
                                {
                                    var t_saleflow = saleflowTemp.Clone() as t_rm_saleflow;
                                    lstSaleFlowTemp.Add(t_saleflow);
                                }
                            }
                        }

                        foreach (var gp in lstSaleFlowTemp)
                        {
                            foreach (var ruleNo in rules)
                            {
                                List<t_rm_plan_master> lstL3 = new List<t_rm_plan_master>();
                                if (ruleNo == "PS" || ruleNo == "PM")
                                {
                                    // Limited variants: PS or PM with ItemHasLimit, PT with a
                                    // positive vip_limit, and DD flagged VipNew_Flag "1".
                                    lstL3 = lstPlanMaster.FindAll(a => a.rule_no == ruleNo && a.ItemHasLimit);
                                }
                                else if (ruleNo == "PT")
                                {
                                    // 在商品促销和会员促销中，如果一个商品设置多个会员促销价格，则根据会员限价，自动匹配商品促销价格
                                    lstL3 = lstPlanMaster.FindAll(a => a.rule_no == ruleNo && a.vip_limit > 0);
                                }
                                else if (ruleNo == "DD") //DDMY
                                {
                                    lstL3 = lstPlanMaster.FindAll(a => a.rule_no == ruleNo && a.VipNew_Flag == "1" && (a.Plusonly != "1" || (a.Plusonly == "1" && is_vip_plus == "1"))); //订单录入，促销初始化
                                }
                                else
                                {
                                    lstL3 = lstPlanMaster.FindAll(a => a.rule_no == ruleNo);
                                }

                                if (lstL3 != null && lstL3.Count > 0)
                                {
                                    // Before the first DD or PE rule runs, the caller's sale list
                                    // is sorted by sale price, highest first, so prices 5, 12 and
                                    // 8 become 12, 8 and 5. List.Sort is not stable, so lines of
                                    // equal price may swap places.
                                    if (ruleNo == "DD" || ruleNo == "PE")
                                    {
                                        //DD取不到降序的值                                                                           
                                        if (exec == "0")
                                        {
                                            listSaleFlow.Sort((x, y) => -1 * x.sale_price.CompareTo(y.sale_price));
                                            exec = "1";
                                        }
                                    }

                                    //按单退货不参与PS PM DD促销
                                    if (!((ruleNo == "PS" || ruleNo == "PM" || ruleNo == "DD") && spCont.SParam.PosNoChangeitem && _optState.CurSaleWay == PosSaleWay.Sale && _optState.RetInfo != null && _optState.RetInfo.IsReturnBySheet))
                                    {
                                        // Unlike the incremental pass, no member-plus flag and no
                                        // daily price table are passed.
                                        PromotionHelper.ExecResultOfPLU(stockNo, listSaleFlow, lstL3, ruleNo,
                                            gp, card_no, spCont.SParam.IsSumItem, cardType, false, null);
                                    }
                                }
                            }
                        }
                        //crm2.0 如果有会员限量产品，那么只要是满足条件如果限量为0就取消促销
                        //cx1832 PMMF/PSMF进行如下特殊处理：之前设定是限量后即使会员不满足条件也不取消活动，现改成
                        //是否限制一个数量产品和数量打折有没有取消活动一致，即如果会员不满足条件则直接取消活动。
                        if (_optState.VipSaleState)
                        {
                            // For members, card-limited PS and PM plans without ItemHasLimit,
                            // which belong to the unlimited set run by SaleQtyInPLU, are run once
                            // more here. This rerun covers only lines that no promotion has marked
                            // yet.
                            try
                            {
                                if (lstPlanMaster.FindIndex(a => (a.rule_no == "PS" || a.rule_no == "PM") && a.card_limit != "0" && !a.ItemHasLimit) != -1)
                                {
                                    if (!(spCont.SParam.PosNoChangeitem && _optState.CurSaleWay == PosSaleWay.Sale && _optState.RetInfo != null && _optState.RetInfo.IsReturnBySheet))
                                    {
                                        LogWriter.WriteLog("正在处理会员限量商品为0的促销...", false);
                                        var lstSaleFlowTemp1 = new List<t_rm_saleflow>();
                                        foreach (var saleflowTemp in listSaleFlow)
                                        {
                                            // Lines already marked by any promotion (a non-empty
                                            // spec_flag) are left out, along with gift and temp
                                            // lines, so fq and other tagged lines are untouched.
                                            if (saleflowTemp.sell_way != "C" && saleflowTemp.temp_dram_flag != "1" && string.IsNullOrEmpty(saleflowTemp.spec_flag))
                                            {
                                                if (!lstSaleFlowTemp1.Exists(a => a.item_no.Equals(saleflowTemp.item_no)))
                                                {
                                                    var t_saleflow = saleflowTemp.Clone() as t_rm_saleflow;
                                                    lstSaleFlowTemp1.Add(t_saleflow);
                                                }
                                            }
                                        }
                                        var lstRule = new List<string>();
                                        lstRule.Add("PS");
                                        lstRule.Add("PM");
                                        foreach (var saleflowTemp in lstSaleFlowTemp1)
                                        {
                                            foreach (var ruleNo in lstRule)
                                            {
                                                var psPmPlanList = new List<t_rm_plan_master>();
                                                // Matches Buy_Item to the item case-insensitively;
                                                // only the item side is trimmed.
                                                psPmPlanList = lstPlanMaster.FindAll(a => a.rule_no == ruleNo && a.card_limit != "0" && !a.ItemHasLimit && a.Buy_Item.ToUpper() == saleflowTemp.item_no.ToUpper().Trim());
                                                if (psPmPlanList != null && psPmPlanList.Count > 0)
                                                {
                                                    PromotionHelper.ExecResultOfPLU(stockNo, listSaleFlow, psPmPlanList, ruleNo, saleflowTemp, card_no, spCont.SParam.IsSumItem, cardType, false, null);
                                                }
                                            }
                                        }
                                        LogWriter.WriteLog("处理结束",false);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Errors in this rerun are logged and swallowed, so the results of
                                // the main rule loop stay on the sale.
                                LogWriter.WriteErrLog(ex);
                            }
                        }
                    }
                }
                #endregion

                #region 3.重新获取会员价
                LogWriter.WriteLog("FullAmtTOT-4", true);

                // "U" ends after merging duplicate lines. Grants, randInfo and whole-order results
                // from the previous full call are left as they were.
                if (!string.IsNullOrEmpty(flag) && flag.ToUpper() == "U")
                {//离开数量框
                    SumItem(listSaleFlow);
                    return true;
                }
                #endregion
                LogWriter.WriteLog("FullAmtTOT-5", true);
            }

            // Phase two starts from empty grant lists, so grants appended earlier in the sale,
            // including those from DoSend, are discarded here.
            if (_listGift == null)
            {
                _listGift = new List<t_rm_plan_gift>();
            }
            else if (_listGift.Count > 0)
            {
                _listGift.Clear();
            }

            if (_listSave == null)
            {
                _listSave = new List<t_rm_plan_save>();
            }
            else if (_listSave.Count > 0)
            {
                _listSave.Clear();
            }

            //part2: 最新商品记录(自动重算已有促销结果)
            LogWriter.WriteLog("FullAmtTOT-6", true);
            {
                #region 折扣促销优惠(PE-全场会员价折扣)
                // PE totals run only with IsSumItem set, using the item plans cached by phase one
                // or by an earlier call.
                if (spCont.SParam.IsSumItem)
                {
                    if (_lstPlanMaster == null)
                    {
                        _lstPlanMaster = new List<t_rm_plan_master>();
                    }
                    var lstL3 = _lstPlanMaster.FindAll(a => a.rule_no == "PE");
                    if (lstL3 != null && lstL3.Count > 0)
                    {
                        PromotionHelper.ExecForPETOT(listSaleFlow, lstL3);
                    }
                }
                #endregion
                LogWriter.WriteLog("FullAmtTOT-7", true);


                //应客户要求并发布至通用版            
                var psPm = new List<string>();

                #region 商品满赠(PG-满赠)

                // psPm starts empty and is handed to the PG fetch and then to the DM fetch. The PG
                // loops below act only on plan numbers it holds after the fetch.
                List<t_rm_promotion_gp> lstPromotGP = new List<t_rm_promotion_gp>();
                // A substring test of the product id against the slash-separated list chooses the
                // newer PG fetch.
                if ("hbposepro/hbposev9/estore10/isszmbalv8/hbposv10/hbposv11/isszmv10/issabmyv7/hbfsv10/issbakev10/okbh11".IndexOf(spCont.SParam.ProductId) >= 0)
                {
                    LogWriter.WriteLog("GetPromotionOfPGNew-Start", true);
                    lstPromotGP = _promoteBll.GetPromotionOfPGNew(listSaleFlow, stockNo, cardType, psPm);
                    LogWriter.WriteLog("GetPromotionOfPGNew-End", true);
                }
                else
                {
                    LogWriter.WriteLog("GetPromotionOfPG-Start", true);
                    lstPromotGP = _promoteBll.GetPromotionOfPG(listSaleFlow, stockNo, cardType, psPm); //商品满赠 
                    LogWriter.WriteLog("GetPromotionOfPG-End", true);
                }
                //增加会员日促销规则
                if (lstPromotGP != null && lstPromotGP.Count > 0 && _promoteBll.IsColumnExists("t_pub_plan_master", "is_vip_day"))
                {
                    // Member-day filter for PG rows. Unlike the plan-row version, it walks the
                    // plan numbers in psPm and keeps or drops all PG rows of one plan together.
                    try
                    {
                        string whereInPlan = "'" + string.Join("','", lstPromotGP.Select(a => (a.Plan_No ?? string.Empty).Replace("'", "''"))) + "'";
                        List<t_pub_vip_day> lstVipDay = _promoteBll.GetVipDay(whereInPlan);
                        LogWriter.WriteLog("进入会员日规则！待计算促销条数：" + lstVipDay.Count + ",lstPromotGP条数：" + lstPromotGP.Count, false);
                        if (lstVipDay != null && lstVipDay.Count > 0)
                        {
                            var lstTemp = new List<t_rm_promotion_gp>();
                            // Rows whose plan number is not in psPm are dropped whenever any
                            // member-day row came back.
                            foreach (var planNo in psPm)
                            {
                                //此促销商品
                                var lstPGTemp = lstPromotGP.FindAll(a => a.Plan_No == planNo);
                                if (lstPGTemp != null && lstPGTemp.Count > 0)
                                {
                                    var vipday = lstVipDay.Where(a => a.plan_no == planNo).FirstOrDefault();
                                    if (vipday != null && !string.IsNullOrWhiteSpace(vipday.plan_no))
                                    {

                                        LogWriter.WriteLog("当前会员日规则：" + Newtonsoft.Json.JsonConvert.SerializeObject(vipday), false);
                                        if (vipday.is_vip_day)
                                        {
                                            if (!string.IsNullOrWhiteSpace(vipday.vip_day_list))
                                            {
                                                string[] lstDay = vipday.vip_day_list.Split(',');
                                                string curDay = DateTime.Now.Day.ToString();
                                                if (Array.IndexOf(lstDay, curDay) >= 0)
                                                {
                                                    lstTemp.AddRange(lstPGTemp);
                                                }
                                            }
                                            else
                                            {
                                                lstTemp.AddRange(lstPGTemp);
                                            }
                                        }
                                        else if (vipday.is_spec_day)
                                        {
                                            if (_optState.VipInfo != null)
                                            {
                                                DateTime? spec_day = null;
                                                if (vipday.spec_day_type == "0")
                                                {
                                                    spec_day = _optState.VipInfo.birthday;
                                                }
                                                else
                                                {
                                                    spec_day = _optState.VipInfo.vip_start_date;
                                                }
                                                if (spec_day.HasValue)
                                                {
                                                    if (vipday.spec_valid_type == "0")
                                                    {
                                                        if (spec_day.Value.Day == DateTime.Now.Day)
                                                        {
                                                            lstTemp.AddRange(lstPGTemp);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (spec_day.Value.Month == DateTime.Now.Month)
                                                        {
                                                            lstTemp.AddRange(lstPGTemp);
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                lstTemp.AddRange(lstPGTemp);
                                            }
                                        }
                                        else
                                        {
                                            lstTemp.AddRange(lstPGTemp);
                                        }
                                    }
                                }
                            }
                            lstPromotGP = lstTemp;
                            LogWriter.WriteLog("会员日规则处理完成：剩余促销条数：" + lstTemp.Count, false);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogWriter.WriteLog("会员日规则异常：" + ex.Message, false);
                        LogWriter.WriteErrLog(ex);
                    }
                }

                if (lstPromotGP != null && lstPromotGP.Count > 0)
                {
                    // Collects candidate sale lists from the PG evaluation. When any exist, the
                    // cheapest candidate replaces the sale.
                    var payList = new List<PromPG_saleflow>();

                    foreach (var planNo in psPm)
                    {

                        //此促销商品
                        var lstPGTemp = lstPromotGP.FindAll(a => a.Plan_No == planNo);
                        if (lstPGTemp != null && lstPGTemp.Count > 0)
                        {
                            // Both overloads run for each plan: the first also receives payList to
                            // record candidates, and the second gets only the sale lines, the rows
                            // and the card.
                            PromotionHelper.ExecResultOfPG(listSaleFlow, lstPGTemp, payList, card_no);
                            PromotionHelper.ExecResultOfPG(listSaleFlow, lstPGTemp, card_no);
                        }
                    }

                    if (payList.Count > 0)
                    {
                        // A candidate's amount is the sum of its lines' sale_money.
                        foreach (var item in payList)
                        {
                            decimal TempAmt = 0;
                            foreach (var temp in item.LstPromoteSaleFlow)
                            {
                                TempAmt += temp.sale_money;
                            }
                            item.SaleAmt = TempAmt;
                        }

                        // Ascending order puts the lowest total first, so candidates of 95.00 and
                        // 88.50 leave the 88.50 lines. The caller's list object is cleared and
                        // refilled rather than replaced, so references to it stay valid.
                        payList = payList.OrderBy(a => a.SaleAmt).ToList();
                        listSaleFlow.Clear();
                        // The chosen candidate's lines are cloned into the sale, one by one in the
                        // candidate's order.
                        foreach (var saleflow in payList[0].LstPromoteSaleFlow)
                        {
                            var saleflowTemp = saleflow.Clone() as t_rm_saleflow;
                            listSaleFlow.Add(saleflowTemp);
                        }



                    }
                }



                LogWriter.WriteLog("FullAmtTOT-8", true);
                // Second-item price plans for the store and card type, with the same psPm list
                // passed in.
                var lstDm = _promoteBll.GetPromotionOfDM(stockNo, cardType, psPm); //第二件特价 
                //增加会员日促销规则
                if (lstDm != null && lstDm.Count > 0 && _promoteBll.IsColumnExists("t_pub_plan_master", "is_vip_day"))
                {
                    // Same plan-row member-day filter, here matched on each DM row's Plan_No.
                    try
                    {
                        string whereInPlan = "'" + string.Join("','", lstDm.Select(a => (a.Plan_No ?? string.Empty).Replace("'", "''"))) + "'";
                        List<t_pub_vip_day> lstVipDay = _promoteBll.GetVipDay(whereInPlan);
                        LogWriter.WriteLog("进入会员日规则！待计算促销条数：" + lstVipDay.Count, false);
                        if (lstVipDay != null && lstVipDay.Count > 0)
                        {
                            var lstTemp = new List<t_rm_promotion_dm>();
                            foreach (var item in lstDm)
                            {
                                var vipday = lstVipDay.Where(a => a.plan_no == item.Plan_No).FirstOrDefault();
                                if (vipday != null && !string.IsNullOrWhiteSpace(vipday.plan_no))
                                {

                                    LogWriter.WriteLog("当前会员日规则：" + Newtonsoft.Json.JsonConvert.SerializeObject(vipday), false);
                                    if (vipday.is_vip_day)
                                    {
                                        if (!string.IsNullOrWhiteSpace(vipday.vip_day_list))
                                        {
                                            string[] lstDay = vipday.vip_day_list.Split(',');
                                            string curDay = DateTime.Now.Day.ToString();
                                            if (Array.IndexOf(lstDay, curDay) >= 0)
                                            {
                                                lstTemp.Add(item);
                                            }
                                        }
                                        else
                                        {
                                            lstTemp.Add(item);
                                        }
                                    }
                                    else if (vipday.is_spec_day)
                                    {
                                        if (_optState.VipInfo != null)
                                        {
                                            DateTime? spec_day = null;
                                            if (vipday.spec_day_type == "0")
                                            {
                                                spec_day = _optState.VipInfo.birthday;
                                            }
                                            else
                                            {
                                                spec_day = _optState.VipInfo.vip_start_date;
                                            }
                                            if (spec_day.HasValue)
                                            {
                                                if (vipday.spec_valid_type == "0")
                                                {
                                                    if (spec_day.Value.Day == DateTime.Now.Day)
                                                    {
                                                        lstTemp.Add(item);
                                                    }
                                                }
                                                else
                                                {
                                                    if (spec_day.Value.Month == DateTime.Now.Month)
                                                    {
                                                        lstTemp.Add(item);
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            lstTemp.Add(item);
                                        }
                                    }
                                    else
                                    {
                                        lstTemp.Add(item);
                                    }
                                }
                            }
                            lstDm = lstTemp;
                            LogWriter.WriteLog("会员日规则处理完成：剩余促销条数：" + lstTemp.Count, false);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogWriter.WriteLog("会员日规则异常：" + ex.Message, false);
                        LogWriter.WriteErrLog(ex);
                    }
                }

                if (lstDm != null && lstDm.Count > 0)
                {
                    PromotionHelper.ExecResultOfDM(listSaleFlow, lstDm);
                }
                #endregion
                LogWriter.WriteLog("FullAmtTOT-9", true);

                // Builds the query list for whole-order plans. Each item appears once, and each
                // class, brand and supplier value is carried only by the first item that has it.
                // Items A and B in class 01 give A with class 01 and B with an empty class.
                var lstItmInfo = new List<t_bd_item_info>();
                foreach (var saleflow in listSaleFlow)
                {
                    if (saleflow.sell_way != "C")
                    {
                        if (!lstItmInfo.Exists(a => a.item_no == saleflow.item_no))
                        {
                            t_bd_item_info info = new t_bd_item_info();
                            info.item_no = saleflow.item_no;
                            if (lstItmInfo.Exists(a => a.item_clsno == saleflow.item_clsno))
                            {
                                info.item_clsno = string.Empty;
                            }
                            else
                            {
                                info.item_clsno = saleflow.item_clsno;
                            }

                            if (lstItmInfo.Exists(a => a.item_brand == saleflow.item_brand))
                            {
                                info.item_brand = string.Empty;
                            }
                            else
                            {
                                info.item_brand = saleflow.item_brand;
                            }

                            if (lstItmInfo.Exists(a => a.main_supcust == saleflow.sup_no))
                            {
                                info.main_supcust = string.Empty;
                            }
                            else
                            {
                                info.main_supcust = saleflow.sup_no;
                            }
                            lstItmInfo.Add(info);
                        }
                    }
                }

                //crm 抵扣券促销
                LogWriter.WriteLog("PromoteFQ->开始", true);
                // Marks FQ-covered lines as not_acct before the whole-order plans are loaded.
                PromoteFQ(stockNo);
                LogWriter.WriteLog("PromoteFQ->结束", true);

                LogWriter.WriteLog("GetPromoteMaster->开始", true);
                // Flag "1" selects whole-order plans. Nothing cached is reused here; the list
                // passed to GetPlanMaster below is null.
                var dtPromote = _promoteBll.GetPromoteMaster(lstItmInfo, cardType, stockNo, "1", 1, card_no);
                LogWriter.WriteLog("GetPromoteMaster->结束", true);
                // Returning here leaves _listGift and _listSave empty, because they were cleared
                // above.
                if (dtPromote == null || dtPromote.Rows.Count <= 0)
                {
                    return false;
                }

                LogWriter.WriteLog("GetPlanMaster->开始", true);
                // This list lives only in this call and never enters _lstPlanMaster.
                var lstPlanMasterTemp = _promoteBll.GetPlanMaster(dtPromote, "1", stockNo, null);
                LogWriter.WriteLog("GetPlanMaster->结束", true);

                if (lstPlanMasterTemp == null || lstPlanMasterTemp.Count <= 0)
                {
                    return false;
                }

                LogWriter.WriteLog("GetConditionPlan->开始", true);
                // Plans are checked against the current sale lines; the steps below read each
                // plan's PromoteFlag and amounts after this call.
                PromotionHelper.GetConditionPlan(lstPlanMasterTemp, listSaleFlow, is_vip_plus);
                LogWriter.WriteLog("GetConditionPlan->结束", true);

                if (_optState.CurSaleWay == PosSaleWay.Sale)
                {
                    //crm2 随机赠券逻辑如下：
                    //可在<优惠策略>菜单定义随机赠券类型的满赠优惠 
                    //活动期间，每笔交易中，销售小计达到一阈值时，根据<优惠策略>菜单中设置的概率及其对应的金额，发出一随机金额券，即便是顾客没有刷卡，仍然发券。
                    if (lstPlanMasterTemp.FindIndex(a => (a.rule_no == "FW")) >= 0)
                    {
                        // PromoteForFW receives _listGift, and its result becomes randInfo;
                        // without an FW plan, randInfo keeps the previous call's value.
                        LogWriter.WriteLog("ExecResultFW->开始", true);
                        if (_listGift == null)
                        {
                            _listGift = new List<t_rm_plan_gift>();
                        }
                        randInfo = new PromoteForFW().ExecResultFW(stockNo, listSaleFlow, lstPlanMasterTemp, _promoteBll, _listGift);
                        LogWriter.WriteLog("ExecResultFW->结束", true);

                        // FW rows are removed once handled, so they are not offered again in the
                        // selection below.
                        lstPlanMasterTemp.RemoveAll(a => (a.rule_no == "FW"));

                        // False here can come with FW grants already in _listGift.
                        if (lstPlanMasterTemp == null || lstPlanMasterTemp.Count <= 0)
                        {
                            return false;
                        }
                    }
                }

                //如果是积点支付，计算促销时去掉积点支付方式的满就送优惠                                
                if (_optState.CurSaleWay == PosSaleWay.Sale)
                {
                    // In sale mode, FR plans bound to a pay way are dropped; PromotePayWay is
                    // where those are priced.
                    if (lstPlanMasterTemp.FindIndex(a => a.rule_no == "FR" && a.pay_way.Length > 0) >= 0)
                    {
                        lstPlanMasterTemp.RemoveAll(a => a.rule_no == "FR" && a.pay_way.Length > 0);
                        if (lstPlanMasterTemp == null || lstPlanMasterTemp.Count <= 0)
                        {
                            return false;
                        }
                    }
                }

                // Without the popup, plans of the same threshold rules are thinned automatically;
                // with the popup every surviving plan is offered.
                if (!spCont.SParam.is_PopSel)
                {
                    foreach (var master in lstPlanMasterTemp)
                    {
                        //相同条件的促销只保留条件最高、审核最新的一条
                        if ("FR/MR/FS/MS/FM/MM/FL/ML".IndexOf(master.rule_no) >= 0)
                        {
                            // Applies only to the rule codes in the slash list above.
                            List<t_rm_plan_master> lstTemp = null;
                            // For each master, other active plans with the same rule, item, range
                            // and cross flag are switched off when their threshold is lower, or
                            // equal but confirmed earlier. Two FR plans on one item at 100 and 200
                            // leave only the 200 plan.
                            lstTemp = lstPlanMasterTemp.FindAll(a =>
                                  a.rule_no == master.rule_no && a.Buy_Item == master.Buy_Item &&
                                  a.range_flag == master.range_flag && a.cross_flag == master.cross_flag &&
                                  ((a.Buy_Qty_Money - master.Buy_Qty_Money) < 0 || ((a.Buy_Qty_Money - master.Buy_Qty_Money) == 0 && (a.confirm_date - master.confirm_date).TotalDays < 0)) &&
                                  a.PromoteFlag);
                            if (lstTemp != null && lstTemp.Count > 0)
                            {
                                foreach (var planMaster in lstTemp)
                                {
                                    planMaster.PromoteFlag = false;
                                }
                            }
                        }
                    }
                    // Also removes plans whose PromoteFlag was already false before this loop.
                    lstPlanMasterTemp.RemoveAll(a => (a.PromoteFlag == false));
                }

                //增加会员日促销规则
                if (lstPlanMasterTemp != null && lstPlanMasterTemp.Count > 0 && _promoteBll.IsColumnExists("t_pub_plan_master", "is_vip_day"))
                {
                    // Same plan-row member-day filter, applied to the whole-order plans.
                    try
                    {
                        string whereInPlan = "'" + string.Join("','", lstPlanMasterTemp.Select(a => (a.plan_no ?? string.Empty).Replace("'", "''"))) + "'";
                        List<t_pub_vip_day> lstVipDay = _promoteBll.GetVipDay(whereInPlan);
                        LogWriter.WriteLog("进入会员日规则！待计算促销条数：" + lstVipDay.Count, false);
                        if (lstVipDay != null && lstVipDay.Count > 0)
                        {
                            var lstTemp = new List<t_rm_plan_master>();
                            foreach (var item in lstPlanMasterTemp)
                            {
                                var vipday = lstVipDay.Where(a => a.plan_no == item.plan_no).FirstOrDefault();
                                if (vipday != null && !string.IsNullOrWhiteSpace(vipday.plan_no))
                                {

                                    LogWriter.WriteLog("当前会员日规则：" + Newtonsoft.Json.JsonConvert.SerializeObject(vipday), false);
                                    if (vipday.is_vip_day)
                                    {
                                        if (!string.IsNullOrWhiteSpace(vipday.vip_day_list))
                                        {
                                            string[] lstDay = vipday.vip_day_list.Split(',');
                                            string curDay = DateTime.Now.Day.ToString();
                                            if (Array.IndexOf(lstDay, curDay) >= 0)
                                            {
                                                lstTemp.Add(item);
                                            }
                                        }
                                        else
                                        {
                                            lstTemp.Add(item);
                                        }
                                    }
                                    else if (vipday.is_spec_day)
                                    {
                                        if (_optState.VipInfo != null)
                                        {
                                            DateTime? spec_day = null;
                                            if (vipday.spec_day_type == "0")
                                            {
                                                spec_day = _optState.VipInfo.birthday;
                                            }
                                            else
                                            {
                                                spec_day = _optState.VipInfo.vip_start_date;
                                            }
                                            if (spec_day.HasValue)
                                            {
                                                if (vipday.spec_valid_type == "0")
                                                {
                                                    if (spec_day.Value.Day == DateTime.Now.Day)
                                                    {
                                                        lstTemp.Add(item);
                                                    }
                                                }
                                                else
                                                {
                                                    if (spec_day.Value.Month == DateTime.Now.Month)
                                                    {
                                                        lstTemp.Add(item);
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            lstTemp.Add(item);
                                        }
                                    }
                                    else
                                    {
                                        lstTemp.Add(item);
                                    }
                                }
                            }
                            lstPlanMasterTemp = lstTemp;
                            LogWriter.WriteLog("会员日规则处理完成：剩余促销条数：" + lstTemp.Count, false);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogWriter.WriteLog("会员日规则异常：" + ex.Message, false);
                        LogWriter.WriteErrLog(ex);
                    }
                }

                if (lstPlanMasterTemp != null && lstPlanMasterTemp.Count > 0)
                {
                    if (lstPlanMasterTemp.Count > 1)
                    {
                        // Orders by vip_limit ascending when any plan carries one.
                        if (lstPlanMasterTemp.FindIndex(a => a.vip_limit > 0) >= 0)
                        {
                            lstPlanMasterTemp.Sort((x, y) => x.vip_limit.CompareTo(y.vip_limit)); //按照单品withVip优先级排序						
                        }
                    }
                    if (lstPlanMasterTemp.Count > 1)
                    {
                        // When FL or ML plans exist, this sort by order_id reorders the whole list
                        // and replaces the vip_limit order.
                        if (lstPlanMasterTemp.FindIndex(a => a.rule_no == "FL" || a.rule_no == "ML") >= 0)
                        {
                            lstPlanMasterTemp.Sort((x, y) => x.order_id.CompareTo(y.order_id)); //满减免好排序，按照order_id排序					
                        }
                    }
                    if (spCont.SParam.is_PopSel)
                    {

                        LogWriter.WriteLog("打开促销方案选择窗口", false);
                        // The dialog is given the remaining plans and the multiple-plan settings.
                        // Only plans in its lstRetPlan with both PromoteFlag and select_flag set
                        // are applied, in that list's order.
                        var frm = new FrmPromotion(lstPlanMasterTemp,
                            spCont.SParam.IsNotPosCxMaMultiplePlan,
                            spCont.SParam.IsFRMultiplePlan, _optState.VipInfo);
                        var res = frm.ShowDialog();
                        LogWriter.WriteLog("窗口已关闭", false);
                        if (res == DialogResult.OK)
                        {
                            // The first applied plan is used as checked. Every later plan is
                            // rechecked against the sale lines already changed by earlier plans,
                            // and skipped when GetConditionPlan leaves its one-item list empty;
                            // the amounts before and after are logged.
                            bool bNotFirst = false;
                            StringBuilder strMsg = new StringBuilder();
                            foreach (var master in frm.lstRetPlan)
                            {
                                if (master.PromoteFlag && master.select_flag)
                                {
                                    if (bNotFirst)
                                    {
                                        LogWriter.WriteLog("促销条件重新检查->GetConditionPlan->开始 plan_no:" + master.plan_no, false);
                                        var befor = "原->AllSaleAmt:" + master.AllSaleAmt + ",SaleAmt:" +
                                                     master.SaleAmt + ",SaleQty:" + master.SaleQty + ",SourceAmt:" +
                                                     master.SourceAmt;
                                        var lstTempPlan = new List<t_rm_plan_master>();
                                        lstTempPlan.Add(master);
                                        PromotionHelper.GetConditionPlan(lstTempPlan, listSaleFlow, "0");
                                        LogWriter.WriteLog("促销条件重新检查->GetConditionPlan->结束", false);
                                        if (lstTempPlan == null || lstTempPlan.Count == 0)
                                        {
                                            var log = befor + ";新->AllSaleAmt:" + master.AllSaleAmt + ",SaleAmt:" +
                                                      master.SaleAmt + ",SaleQty:" + master.SaleQty + ",SourceAmt:" +
                                                      master.SourceAmt;
                                            LogWriter.WriteLog("促销条件重算后不满足促销条件->" + log, false);
                                            continue;
                                        }
                                    }
                                    // Applies the plan to the sale lines; the plan's GiftList and
                                    // SaveList, as read after this call, are appended to the grant
                                    // lists.
                                    PromotionHelper.ExecResultOfTOT(listSaleFlow, master, spCont.SParam.IsNotPosCxMaMultiple,
                                        spCont.SParam.IsNonStockSale, spCont.SParam.gift_num, card_no);

                                    if (master.GiftList.Count > 0)
                                    {
                                        _listGift.AddRange(master.GiftList);
                                    }
                                    if (master.SaveList.Count > 0)
                                    {
                                        _listSave.AddRange(master.SaveList);
                                    }
                                    bNotFirst = true;
                                }
                            }
                            //订单录入结算，返回赠券信息供卷打印
                            if (_listGift.Count > 0)
                            {
                                bool bNoRuleFW = false;
                                strMsg.AppendLine("当前销售额可以赠送：");
                                foreach (var gift in _listGift)
                                {
                                    // FW coupons are left out of the message, and the message
                                    // appears only when some other coupon exists.
                                    if (gift.RuleNo == "FW") continue;
                                    bNoRuleFW = true;
                                    strMsg.AppendLine(string.Format("礼券类别[{0}]，面值[{1:N2}]，[{2:N2}]张", gift.Type, gift.Value, gift.Qty));
                                }

                                if (bNoRuleFW)
                                {
                                    MsgBox.Show(strMsg.ToString());
                                }
                            }
                        }
                        // Disposed whether or not the dialog was confirmed; plans are applied only
                        // on OK.
                        frm.Dispose();
                    }
                    else
                    {
                        // Without the popup, the plan order is set before PromoteSel chooses. For
                        // this product id, when any plan has a threshold, plans are grouped by
                        // rule code with the highest threshold first. Other products reorder that
                        // way only when two or more FH plans exist.
                        if (spCont.SParam.ProductId.ToLower() == "estore10")
                        {
                            if (lstPlanMasterTemp.Count > 1)
                            {
                                if (lstPlanMasterTemp.FindIndex(a => a.Buy_Qty_Money > 0) >= 0)
                                {
                                    lstPlanMasterTemp = lstPlanMasterTemp.OrderBy(o => o.rule_no).ThenByDescending(o => o.Buy_Qty_Money).ToList();
                                }
                            }
                        }
                        else
                        {
                            if (lstPlanMasterTemp.Count > 1)
                            {
                                if (lstPlanMasterTemp.FindIndex(a => (a.rule_no == "FH")) >= 0)
                                {
                                    var lstPlanFH = lstPlanMasterTemp.FindAll(a => (a.rule_no == "FH"));
                                    if (lstPlanFH != null && lstPlanFH.Count > 1)
                                    {
                                        lstPlanMasterTemp = lstPlanMasterTemp.OrderBy(o => o.rule_no).ThenByDescending(o => o.Buy_Qty_Money).ToList();
                                    }
                                }
                            }
                        }

                        // PromoteSel's isSelect and lstRetPlan are used like the dialog's result.
                        // On this path only GiftList is collected; SaveList is not added to
                        // _listSave.
                        PubConsole.BLL.PromoteSel promoteSel = new PubConsole.BLL.PromoteSel(lstPlanMasterTemp, _optState.VipInfo);
                        if (promoteSel.isSelect)
                        {
                            bool bNotFirst = false;
                            foreach (var master in promoteSel.lstRetPlan)
                            {
                                if (master.PromoteFlag && master.select_flag)
                                {
                                    if (bNotFirst)
                                    {
                                        LogWriter.WriteLog("促销条件重新检查->GetConditionPlan->开始 plan_no:" + master.plan_no, false);
                                        var befor = "原->AllSaleAmt:" + master.AllSaleAmt + ",SaleAmt:" +
                                                     master.SaleAmt + ",SaleQty:" + master.SaleQty + ",SourceAmt:" +
                                                     master.SourceAmt;
                                        var lstTempPlan = new List<t_rm_plan_master>();
                                        lstTempPlan.Add(master);
                                        PromotionHelper.GetConditionPlan(lstTempPlan, listSaleFlow, "0");
                                        LogWriter.WriteLog("促销条件重新检查->GetConditionPlan->结束", false);
                                        if (lstTempPlan == null || lstTempPlan.Count == 0)
                                        {
                                            var log = befor + ";新->AllSaleAmt:" + master.AllSaleAmt + ",SaleAmt:" +
                                                      master.SaleAmt + ",SaleQty:" + master.SaleQty + ",SourceAmt:" +
                                                      master.SourceAmt;
                                            LogWriter.WriteLog("促销条件重算后不满足促销条件->" + log, false);
                                            continue;
                                        }
                                    }
                                    PromotionHelper.ExecResultOfTOT(listSaleFlow, master, spCont.SParam.IsNotPosCxMaMultiple,
                                        spCont.SParam.IsNonStockSale, spCont.SParam.gift_num, card_no);

                                    if (master.GiftList.Count > 0)
                                    {
                                        _listGift.AddRange(master.GiftList);
                                    }
                                    bNotFirst = true;
                                }
                            }
                        }
                    }
                    // Lines flagged "fh" by a whole-order plan trigger the duplicate-line merge
                    // before returning.
                    if (listSaleFlow.FindIndex(a => a.spec_flag == "fh") >= 0) //赠品加合计项
                    {
                        SumItem(listSaleFlow);
                    }
                }
                LogWriter.WriteLog("FullAmtTOT-10", true);
                return true;
            }
        }

        /// <summary>
        /// 抵扣券促销
        /// </summary>
        /// <param name="stockNo"></param>
        private void PromoteFQ(string stockNo)
        {
            // Runs for member sales only. It marks as not_acct every line of
            // _optState.ListSaleFlow, the shared list rather than the list FullAmtTOT was given,
            // that an FQ plan covers.
            if (!_optState.VipSaleState)
            {
                return;
            }
            List<PromoteGift> promoteFQList = _promoteBll.GetPromoteFQ(stockNo);

            if (promoteFQList.Count == 0)
            {
                return;
            }

            foreach (t_rm_saleflow saleflow in _optState.ListSaleFlow)
            {
                //找货类
                foreach (PromoteGift gift in promoteFQList)
                {
                    // Item_Name's prefix sets the match kind: ITEM needs the exact item number,
                    // CLS a class starting with Item_No, and BRAND a brand starting with it. CLS
                    // with "01" marks class "0103". The first matching plan ends the search for
                    // that line.
                    if (gift.Item_Name.StartsWith("ITEM") && gift.Item_No == saleflow.item_no)
                    {
                        saleflow.not_acct = true;
                        break;
                    }

                    if (gift.Item_Name.StartsWith("CLS") && saleflow.item_clsno.StartsWith(gift.Item_No))
                    {
                        saleflow.not_acct = true;
                        break;
                    }

                    if (gift.Item_Name.StartsWith("BRAND") && saleflow.item_brand.StartsWith(gift.Item_No))
                    {
                        saleflow.not_acct = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 计算抵扣券
        /// </summary>
        /// <param name="stockNo"></param>
        public void DisposalFQ(string stockNo)
        {
            // Offers accumulated-purchase coupons only when the server is connected, the sale mode
            // is Sale, a member is present and popup selection is on. The non-gift lines go to
            // CheckCanSend. If rows come back, a second form built from them is shown, and on OK
            // its choices go through AccumulateSend_S2 to DoSend, which adds gift lines to the
            // shared sale.
            if (!SpContext.GetMcContext().SParam.SGConn.IsConnectServer)
            {
                return;
            }
            if (_optState.CurSaleWay != PosSaleWay.Sale)
            {
                return;
            }
            if (!_optState.VipSaleState)
            {
                return;
            }
            if (!SpContext.GetMcContext().SParam.is_PopSel)
            {
                return;
            }

            using (FrmAccumulateSend frm = new FrmAccumulateSend())
            {
                string items = string.Empty;

                foreach (t_rm_saleflow saleflow in _optState.ListSaleFlow)
                {
                    if (saleflow.sell_way == "C")
                    {
                        continue;
                    }
                    if (spCont.SParam.ProductId == "issabmyv7" || spCont.SParam.ProductId == "62")
                    {
                        // Each line becomes "item|class|brand|qty,", with spec_flag as a fifth
                        // field for the two product ids tested above, for example "A001|01|B1|2|,"
                        // for an unmarked line.
                        items += saleflow.item_no + "|" + saleflow.item_clsno + "|" + saleflow.item_brand + "|" + saleflow.sale_qnty + "|" + saleflow.spec_flag + ",";
                    }
                    else
                    {
                        items += saleflow.item_no + "|" + saleflow.item_clsno + "|" + saleflow.item_brand + "|" + saleflow.sale_qnty + ",";

                    }
                }
                LogWriter.WriteLog("spCont.SParam.ProductId为：" + spCont.SParam.ProductId + ",cur_items是：" + items, false);

                // The first form instance only asks which coupons this card may receive for the
                // listed goods.
                DataTable dtTemp = frm.CheckCanSend(stockNo, _optState.VipInfo.card_type, _optState.VipInfo.card_id, items);
                if (dtTemp == null || dtTemp.Rows.Count <= 0)
                {
                    return;
                }

                // The second instance is built from that result table and the member record, and
                // its selections feed DoSend.
                using (FrmAccumulateSend frm1 = new FrmAccumulateSend(stockNo, _optState.VipInfo, dtTemp))
                {
                    DialogResult result = frm1.ShowDialog();
                    if (result == DialogResult.OK)
                    {
                        AccumulateSend_S2(frm1);
                    }
                }
            }
        }

        /// <summary>
        /// 积点支付/刷卡計算促销活动
        /// </summary>
        /// <param name="cardType">符合条件支付方式</param>
        /// <param name="payWay">>以哪种方式计算促销结果</param>
        /// <param name="payAmt">支付金额或积点</param>
        /// <param name="payWayResult">优惠应结结果</param>
        /// <returns></returns>
        public bool PromotePayWay(string stockNo, string cardType, string payWay, decimal payAmt, string sup_no, PromPayWayClass payWayResult)
        {
            // Prices the FR discount for paying payAmt by pay way payWay. Plans are loaded for one
            // item info that carries only the supplier. FR plans with range A or S, the same pay
            // way and a threshold not above payAmt qualify; among several, the latest-confirmed
            // survive and the highest threshold wins. Result_Price is the discount, multiplied by
            // the whole number of thresholds in payAmt when Multiple_Flag is "1". It returns false
            // when nothing qualifies.
            if (string.IsNullOrEmpty(payWay))
            {
                return false;
            }

            if (cardType == null)
            {
                cardType = string.Empty;
            }

            var lstItem = new List<t_bd_item_info>();
            var info = new t_bd_item_info();
            info.main_supcust = sup_no;
            lstItem.Add(info);
            LogWriter.WriteLog("GetPromoteMaster->开始", true);
            // Flag "1" loads whole-order plans, with an empty card number even for member sales.
            DataTable dt = _promoteBll.GetPromoteMaster(lstItem, cardType, stockNo, "1", 1, "");
            LogWriter.WriteLog("GetPromoteMaster->结束", true);
            if (dt == null || dt.Rows.Count <= 0)
            {
                return false;
            }

            LogWriter.WriteLog("GetPlanMaster->开始", true);
            List<t_rm_plan_master> lstPlanMasterTemp = _promoteBll.GetPlanMaster(dt, "1", stockNo, null);
            LogWriter.WriteLog("GetPlanMaster->结束", true);

            if (lstPlanMasterTemp == null || lstPlanMasterTemp.Count <= 0)
            {
                return false;
            }

            //促销条件判断，选择符合的促销方式
            var lstPlan = lstPlanMasterTemp.FindAll(
                a =>
                    a.rule_no == "FR" &&
                    (a.range_flag == "A" || a.range_flag == "S") && a.pay_way == payWay &&
                    a.Buy_Qty_Money <= payAmt);
            // No plan at or under the paid amount means no discount.
            if (lstPlan == null || lstPlan.Count <= 0)
            {
                return false;
            }

            if (lstPlan.Count > 1)
            {
                // All candidates are FR, so each plan confirmed earlier than another candidate is
                // switched off; plans tied on the latest confirm date all stay.
                foreach (var master in lstPlan)
                {
                    //同一规则只保留审核最新的一条
                    var lstTemp = lstPlan.FindAll(a => a.rule_no == master.rule_no &&
                                                      (a.confirm_date - master.confirm_date).TotalDays < 0 &&
                                                      a.PromoteFlag);
                    if (lstTemp != null && lstTemp.Count > 0)
                    {
                        foreach (var planMaster in lstTemp)
                        {
                            planMaster.PromoteFlag = false;
                        }
                    }
                }
                lstPlan.RemoveAll(a => (a.PromoteFlag == false));
                if (lstPlan == null || lstPlan.Count <= 0)
                {
                    return false;
                }
            }
            // Thresholds of 50 and 100 with a payAmt of 120 both qualify, and the 100 plan is
            // used.
            lstPlan = lstPlan.OrderByDescending(a => a.Buy_Qty_Money).ToList();
            var t_plan = lstPlan[0];
            decimal reduceAmt = t_plan.Result_Price;
            if (t_plan.Multiple_Flag.Trim().Equals("1"))//积点支付时的倍数问题需要注意            
            {
                // The cast truncates: a threshold of 100, a Result_Price of 10 and a payAmt of 350
                // give 3 and a discount of 30. A quotient below 1 keeps the single discount.
                int iTemp = (int)(payAmt / t_plan.Buy_Qty_Money);
                if (iTemp > 0)
                {
                    reduceAmt = reduceAmt * iTemp;
                }
            }
            string rule_no = t_plan.rule_no.ToLower();
            payWayResult.result = new PromPayWayResult();
            payWayResult.result.plan_no = t_plan.plan_no;
            payWayResult.result.amt = t_plan.Buy_Qty_Money; //满积点;    
            payWayResult.result.reduceAmt = reduceAmt; //打折金额;                
            // spec_flag is "^" plus the lowercase rule code, so "^fr" here; update_flag "1" marks
            // that a result was written.
            payWayResult.result.spec_flag = "^" + rule_no;
            payWayResult.update_flag = "1";
            return true;
        }

        /// <summary>
        /// 数量、打折、每满减等计算促销结果
        /// </summary>
        /// <param name="listSaleFlow">商品销售分录对象</param>
        /// <param name="planRow">促销行对象</param>
        /// <returns></returns>
        public bool SaleQtyInPLU(string stockNo, List<t_rm_saleflow> listSaleFlow, bool isNew, bool byVipPrice, string is_vip_plus = "0")
        {
            // Full item-price recompute, used when the member changes. It resets the promotion
            // result of every eligible line, discards the cached plans, fetches plans for all
            // items and applies the member-day filter. Only with isNew true does it then run DD,
            // PT, PS and PM, using byVipPrice as the member-plus flag. With isNew false the plans
            // are refreshed and reset prices stay, but false is returned.
            LogWriter.WriteLog("SaleQtyInPLU-Start", true);

            string strSource = string.Empty;
            var card_no = string.Empty; //crm2
            List<t_rm_saleflow> lstSaleFlowTemp = new List<t_rm_saleflow>();
            foreach (var saleflow in listSaleFlow)
            {
                // Gift lines lose their promotion mark and take no further part.
                if (saleflow.sell_way == "C")
                {
                    saleflow.spec_flag = string.Empty;
                    continue;
                }
                if (saleflow.temp_dram_flag == "1" || saleflow.promote_flag == "N") continue;

                // Driving rows are cloned before the reset below, so each holds its item's values
                // as they were on entry.
                if (!lstSaleFlowTemp.Exists(a => a.item_no.Equals(saleflow.item_no)))
                {
                    var t_saleflow = saleflow.Clone() as t_rm_saleflow;
                    lstSaleFlowTemp.Add(t_saleflow);
                }

                // po, pa, ds and da lines keep their current prices and are not reset, though
                // their item still drives the rule passes.
                if (saleflow.spec_flag.ToLower() == "po" || saleflow.spec_flag.ToLower() == "pa" ||
                    saleflow.spec_flag.ToLower() == "ds" || saleflow.spec_flag.ToLower() == "da") continue;
                //crm2 只要是会员的，则以重读为准，否则重置筛选出来的行数
                if (_optState.VipInfo != null && !string.IsNullOrEmpty(saleflow.plan_no))
                {
                    // For members, a line already priced by PS, PT or PM with a plan number may
                    // keep that price, depending on the product test below.
                    if (saleflow.spec_flag.ToLower() == "ps" || saleflow.spec_flag.ToLower() == "pt" ||
                        saleflow.spec_flag.ToLower() == "pm")
                    {
                        if ("sxposflag10".IndexOf(spCont.SParam.ProductId.ToLower()) >= 0)
                        {
                            // For products matched by this substring test, a price with more than
                            // two decimals is kept. 12.345 times 100 is 1234.5, not 1234, so the
                            // line is skipped; 12.34 is reset.
                            if (saleflow.sale_price * 100 != (int)(saleflow.sale_price * 100)) continue;
                        }
                        else
                        {
                            // For other products, a price equal to the member price is kept when
                            // PosLimitSpec is off.
                            if (!spCont.SParam.PosLimitSpec && saleflow.sale_price == saleflow.vip_price)
                            {
                                LogWriter.WriteLog("SaleQtyInPLU=>ResetSaleflow:" + saleflow.item_no + "," + saleflow.sale_price + "," + saleflow.spec_flag + "," + saleflow.plan_no + "跳过重置价格!", false);
                                continue;
                            }
                        }
                    }
                }
                // Log record per reset line: item, source price, sale price, quantity, money,
                // flag, plan and member price.
                string t_s = string.Format("{0},{1},{2},{3},{4},{5},{6},{7}|", saleflow.item_no, saleflow.source_price, saleflow.sale_price, saleflow.sale_qnty, saleflow.sale_money, saleflow.spec_flag, saleflow.plan_no, saleflow.vip_price);
                strSource += t_s;
                // Called only for lines that passed every exclusion above.
                PromotionHelper.ResetSaleflow(saleflow, true);
            }
            LogWriter.WriteLog("SaleQtyInPLU=>ResetSaleflow:" + strSource, false);

            if (_lstPlanMaster != null)
            {
                _lstPlanMaster.Clear();
            }

            string cardType = string.Empty;
            if (_optState.VipSaleState)
            {
                cardType = _optState.VipInfo.card_type;
                card_no = _optState.VipInfo.card_id;
            }

            // Same one-value-once query list as in FullAmtTOT's whole-order phase, also skipping
            // promote_flag "N" lines.
            var lstItmInfo = new List<t_bd_item_info>();
            foreach (var saleflow in listSaleFlow)
            {
                if (saleflow.sell_way == "C")
                {
                    continue;
                }
                if (saleflow.temp_dram_flag == "1")
                {
                    continue;
                }
                if (saleflow.promote_flag == "N")
                {
                    continue;
                }
                if (!lstItmInfo.Exists(a => a.item_no == saleflow.item_no))
                {
                    t_bd_item_info info = new t_bd_item_info();
                    info.item_no = saleflow.item_no;

                    if (lstItmInfo.Exists(a => a.item_clsno == saleflow.item_clsno))
                    {
                        info.item_clsno = string.Empty;
                    }
                    else
                    {
                        info.item_clsno = saleflow.item_clsno;
                    }

                    if (lstItmInfo.Exists(a => a.item_brand == saleflow.item_brand))
                    {
                        info.item_brand = string.Empty;
                    }
                    else
                    {
                        info.item_brand = saleflow.item_brand;
                    }

                    if (lstItmInfo.Exists(a => a.main_supcust == saleflow.sup_no))
                    {
                        info.main_supcust = string.Empty;
                    }
                    else
                    {
                        info.main_supcust = saleflow.sup_no;
                    }

                    lstItmInfo.Add(info);
                }
            }

            //根据录入商品获取单品促销主表信息
            DataTable dt = _promoteBll.GetPromoteMaster(lstItmInfo, cardType, stockNo,
               "0", 1, card_no);
            // Cleared before the empty test, so an empty result still leaves no pending re-read.
            _optState.IsReRead = false;
            if (dt == null || dt.Rows.Count <= 0)
            {
                return false;
            }
            LogWriter.WriteLog("SaleQtyInPLU=>GetPromoteMaster:" + dt.Rows.Count.ToString(), false);

            // Replaces the cache with a fresh list; nothing from earlier calls is merged in.
            _lstPlanMaster = _promoteBll.GetPlanMaster(dt, "0", stockNo,null);
            //增加会员日促销规则
            if (_lstPlanMaster != null && _lstPlanMaster.Count > 0 && _promoteBll.IsColumnExists("t_pub_plan_master", "is_vip_day"))
            {
                // Same plan-row member-day filter as in the incremental pass.
                try
                {
                    string whereInPlan = "'" + string.Join("','", _lstPlanMaster.Select(a => (a.plan_no ?? string.Empty).Replace("'", "''"))) + "'";
                    List<t_pub_vip_day> lstVipDay = _promoteBll.GetVipDay(whereInPlan);
                    LogWriter.WriteLog("进入会员日规则！待计算促销条数：" + lstVipDay.Count, false);
                    if (lstVipDay != null && lstVipDay.Count > 0)
                    {
                        var lstTemp = new List<t_rm_plan_master>();
                        foreach (var item in _lstPlanMaster)
                        {
                            var vipday = lstVipDay.Where(a => a.plan_no == item.plan_no).FirstOrDefault();
                            if (vipday != null && !string.IsNullOrWhiteSpace(vipday.plan_no))
                            {
                                LogWriter.WriteLog("当前会员日规则：" + Newtonsoft.Json.JsonConvert.SerializeObject(vipday), false);
                                if (vipday.is_vip_day == true)
                                {
                                    if (!string.IsNullOrWhiteSpace(vipday.vip_day_list))
                                    {
                                        string[] lstDay = vipday.vip_day_list.Split(',');
                                        string curDay = DateTime.Now.Day.ToString();
                                        if (Array.IndexOf(lstDay, curDay) >= 0)
                                        {
                                            lstTemp.Add(item);
                                        }
                                    }
                                    else
                                    {
                                        lstTemp.Add(item);
                                    }
                                }
                                else if (vipday.is_spec_day == true)
                                {
                                    //特殊日 判断
                                    // 0:生日 1:入会日期；
                                    if (_optState.VipInfo != null)
                                    {
                                        DateTime? spec_day = null;
                                        if (vipday.spec_day_type == "0")
                                        {
                                            spec_day = _optState.VipInfo.birthday;
                                        }
                                        else
                                        {
                                            spec_day = _optState.VipInfo.vip_start_date;
                                        }
                                        if (spec_day.HasValue)
                                        {
                                            //0:日，1月；

                                            if (vipday.spec_valid_type == "0")
                                            {
                                                if (spec_day.Value.Day == DateTime.Now.Day)
                                                {
                                                    lstTemp.Add(item);
                                                }
                                            }
                                            else
                                            {
                                                if (spec_day.Value.Month == DateTime.Now.Month)
                                                {
                                                    lstTemp.Add(item);
                                                }
                                            }

                                        }
                                    }
                                    else
                                    {
                                        lstTemp.Add(item);
                                    }
                                }
                                else
                                {
                                    lstTemp.Add(item);
                                }
                            }
                        }
                        _lstPlanMaster = lstTemp;
                        LogWriter.WriteLog("会员日规则处理完成：剩余促销条数：" + lstTemp.Count, false);
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.WriteLog("会员日规则异常：" + ex.Message, false);
                    LogWriter.WriteErrLog(ex);
                }
            }
            if (lstPlanMaster == null || lstPlanMaster.Count <= 0)
            {
                return false;
            }

            strSource = string.Empty;
            foreach (var plan in lstPlanMaster)
            {
                strSource += string.Format("{0},{1},{2},{3},{4}|", plan.rule_no, plan.plan_no, plan.Buy_Item, plan.card_limit, plan.Buy_Qty_Money);
            }
            LogWriter.WriteLog("SaleQtyInPLU=>lstPlanMaster:" + strSource, false);
            // isNew false ends here, with refreshed plans and reset lines but no rule applied.
            if (isNew == false)
            {
                return false;
            }

            //part2: 最新商品记录(自动重算已有促销结果)
            var rules = new List<string>();
            rules.Add("DD"); //DDMY
            rules.Add("PT"); //指定商品促销(其他)
            rules.Add("PS"); //指定客户商品促销
            rules.Add("PM"); //输入会员刷卡促销
            if (_optState.CurSaleWay == PosSaleWay.Return)
            {
                rules = new List<string>();
                rules.Add("DD"); //DDMY
                if (spCont.SParam.PosReturnTj)
                {
                    rules.Add("PS"); //指定客户商品促销
                    rules.Add("PM"); //输入会员刷卡促销
                }
            }

            //会员每日优惠
            DataTable psPrice = null;
            var queryPlan = lstPlanMaster.FindAll(a => a.rule_no == "DD" && a.VipNew_Flag != "1");
            if (queryPlan != null && queryPlan.Count > 0)
            {
                var time = DateTime.Now.ToString("HH:mm:ss");
                // The daily price table is built from the driving rows, which hold the values from
                // before the reset.
                psPrice = GetPSPrice2(stockNo, string.Empty, time, cardType, lstSaleFlowTemp);
            }

            foreach (var gp in lstSaleFlowTemp)
            {
                foreach (var ruleNo in rules)
                {
                    List<t_rm_plan_master> lstL3 = new List<t_rm_plan_master>();
                    if (ruleNo == "PS" || ruleNo == "PM")
                    {
                        lstL3 = lstPlanMaster.FindAll(a => a.rule_no == ruleNo && !a.ItemHasLimit);
                    }
                    else if (ruleNo == "PT")
                    {
                        // 在商品促销和会员促销中，如果一个商品设置多个会员促销价格，则根据会员限价，自动匹配商品促销价格
                        lstL3 = lstPlanMaster.FindAll(a => a.rule_no == ruleNo && a.vip_limit <= 0);
                    }
                    else if (ruleNo == "DD")
                    {
                        lstL3 = lstPlanMaster.FindAll(a => a.rule_no == ruleNo && a.VipNew_Flag != "1" && (a.Plusonly != "1" || (a.Plusonly == "1" && is_vip_plus == "1")));

                    }
                    else
                    {
                        lstL3 = lstPlanMaster.FindAll(a => a.rule_no == ruleNo);
                    }

                    if (lstL3 != null && lstL3.Count > 0)
                    {
                        //按单退货不参与PS PM促销
                        if (!((ruleNo == "PS" || ruleNo == "PM" || ruleNo == "DD") && spCont.SParam.PosNoChangeitem && _optState.CurSaleWay == PosSaleWay.Sale && _optState.RetInfo != null && _optState.RetInfo.IsReturnBySheet))
                        {
                            // byVipPrice takes the place of the incremental pass's vipPlus flag.
                            PromotionHelper.ExecResultOfPLU(stockNo, listSaleFlow, lstL3, ruleNo, gp,
                            card_no, spCont.SParam.IsSumItem, cardType, byVipPrice, psPrice);
                        }
                    }
                }
            }
            strSource = string.Empty;
            foreach (var sel in listSaleFlow)
            {
                strSource += string.Format("{0},{1},{2},{3},{4},{5},{6},{7}|", sel.item_no, sel.source_price, sel.sale_price, sel.sale_qnty, sel.sale_money, sel.spec_flag, sel.plan_no, sel.vip_price);
            }
            LogWriter.WriteLog("SaleQtyInPLU=>设置促销价2:" + strSource, false);
            LogWriter.WriteLog("SaleQtyInPLU-End", true);
            return true;

        }

        /// <summary>
        /// Moves a line to the member price when that price is lower. A zero vip_price falls back
        /// to sale_price, so only source_vip_price changes. A sale price of 10, a member price of
        /// 8.5 and quantity 2 give flag "pv", price 8.5 and money 17 without rounding, and the plan
        /// number is cleared.
        /// </summary>
        private void SetVipPrice(t_rm_saleflow saleflow)
        {
            decimal vip_price = 0;
            decimal sourcevip_price = 0;
            bool bl = false;

            vip_price = saleflow.vip_price == 0 ? saleflow.sale_price : saleflow.vip_price;
            sourcevip_price = vip_price;
            bl = true;

            //如果附加了设置会员价金额和数量，则会员的每满减打折等折扣进行变更
            if (bl == true)
            {
                saleflow.source_vip_price = sourcevip_price;
                if (sourcevip_price < saleflow.sale_price)
                {
                    saleflow.spec_flag = "pv";
                    saleflow.sale_price = saleflow.source_vip_price;
                    saleflow.sale_money = saleflow.sale_price * saleflow.sale_qnty;
                    saleflow.plan_no = string.Empty;
                }
            }
        }

        /// <summary>
        /// 会员输入或撤销 -> 重新取会员价
        /// </summary>
        public bool ResetSaleFlowByVip(string stockNo, bool isVip, string sale_way, string is_vip_plus = "0")
        {
            // Runs when a member is entered or removed. By-sheet returns are left untouched.
            // Otherwise it recomputes item promotions on the shared sale list with isNew true,
            // ignoring that call's result. It then applies the member price to each eligible line,
            // or sets source_vip_price to -1 when there is no member, and it always returns true.
            if (_optState.CurSaleWay == PosSaleWay.Return && _optState.RetInfo != null && _optState.RetInfo.IsReturnBySheet)
            {
                //按单退货不计算会员价                
                LogWriter.WriteLog("会员输入或撤销->按单退货不计算促销价", false);
                return true;
            }

            LogWriter.WriteLog("ResetSaleFlowByVip-Start", true);

            bool isCXVip = false;
            // Only member sale_way "1" turns on member-plus pricing in the recompute.
            if (isVip && sale_way == "1")
            {
                isCXVip = true;
            }
            //1:4取原价重算
            SaleQtyInPLU(stockNo, _optState.ListSaleFlow, true, isCXVip, is_vip_plus);

            //2:重新赋会员价    
            foreach (var saleflow in _optState.ListSaleFlow)
            {
                if (saleflow.promote_flag == "N")
                    continue;
                // Same exclusions as in the recompute, so these lines keep their prices here too.
                if (saleflow.spec_flag.ToLower() == "po" || saleflow.spec_flag.ToLower() == "pa" || saleflow.spec_flag.ToLower() == "ds" || saleflow.spec_flag.ToLower() == "da") continue;
                if (isVip)
                {
                    SetVipPrice(saleflow);
                }
                else
                {
                    // -1 marks that no member price was applied to this line.
                    saleflow.source_vip_price = -1;
                }                
            }
            LogWriter.WriteLog("ResetSaleFlowByVip-End", true);

            return true;
        }

        /// <summary>
        /// 处理退货状态下金额为0商品活动促销结果
        /// </summary>
        /// <param name="listSaleFlow"></param>
        public void SetNoAccFlag(List<t_rm_saleflow> listSaleFlow)
        {
            // Collects the distinct plan numbers of lines not yet marked not_acct and asks
            // GetNotAccFlag which of those plans return rows. Every line of a returned plan is
            // marked, including lines already marked. Errors are logged and leave earlier marks in
            // place.
            try
            {
                var lst = new List<string>();
                foreach (var saleflow in listSaleFlow)
                {
                    if (saleflow.not_acct == false)
                    {
                        if (!string.IsNullOrEmpty(saleflow.plan_no))
                        {
                            if (!(lst.Exists(a => a.Equals(saleflow.plan_no))))
                            {
                                lst.Add(saleflow.plan_no);
                            }
                        }
                    }
                }

                if (lst.Count > 0)
                {
                    // Queried only when at least one plan number was found.
                    var dt = _promoteBll.GetNotAccFlag(lst);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            string plan_no = dt.Rows[i]["plan_no"].TryStr();
                            var lstflow = listSaleFlow.FindAll(a => a.plan_no == plan_no);
                            if (lstflow != null && lstflow.Count > 0)
                            {
                                foreach (var saleflow in lstflow)
                                {
                                    saleflow.not_acct = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrLog(ex);
            }
        }

        /// <summary>
        /// 促销信息-获取会员等级商品信息
        /// </summary>
        public DataTable GetPSPrice(string branchNo, string itemNo, string time, bool _IsItemQLocal)
        {
            // Uses the server when connected and the caller's local flag is off, otherwise the
            // local store, with an empty member type.
            if ((SpContext.GetMcContext().SParam.SGConn.IsConnectServer) && (!_IsItemQLocal))
            {
                return SpContext.GetMcContext().SParam.SGConn.ServerDal.GetPSPrice(branchNo, itemNo, time, "");
            }

            return SpContext.GetMcContext().SParam.SGConn.LocalDal.GetPSPrice(branchNo, itemNo, time, "");
        }

        public DataTable GetPSPrice2(string branchNo, string itemNo, string time, string vipType = "", List<t_rm_saleflow> listSaleFlow = null)
        {
            // Same choice, but the local flag comes from the context, and the member type and sale
            // lines are passed through.
            if ((SpContext.GetMcContext().SParam.SGConn.IsConnectServer) && (!SpContext.GetMcContext().SParam.IsItemQLocal))
            {
                return SpContext.GetMcContext().SParam.SGConn.ServerDal.GetPSPrice2(branchNo, itemNo, time, vipType, listSaleFlow);
            }

            return SpContext.GetMcContext().SParam.SGConn.LocalDal.GetPSPrice2(branchNo, itemNo, time, vipType, listSaleFlow);
        }

        /// <summary>
        /// 累计商品购买(特别用在随机码的累计送券方案)
        /// </summary>
        /// <param name="listSaleFlow"></param>
        private void SumItem(List<t_rm_saleflow> listSaleFlow)
        {
            // Merges duplicate unsaved lines (flow_id 0) that share item, price, plan, flag,
            // discount rate and barcode. It returns at once when no line has flow_id 0. Errors are
            // logged, which can leave the list partly merged.
            try
            {
                if (listSaleFlow != null)
                {
                    if (listSaleFlow.FindAll(a => a.flow_id == 0).Count == 0)
                    {
                        return;
                    }
                }

                // com_no is renumbered from 1 so each line has a distinct key for the match below.
                // Merged-into lines keep their numbers, so gaps remain after removals.
                decimal comNo = 0;
                foreach (var saleflowRow in listSaleFlow)
                {
                    comNo++;
                    saleflowRow.com_no = comNo;
                }

                string str = Newtonsoft.Json.JsonConvert.SerializeObject(listSaleFlow);
                LogWriter.WriteLog("累加商品开始", false);
                LogWriter.WriteLog(str, true);
                {
                    for (int i = listSaleFlow.Count - 1; i >= 0; i--)
                    {
                        t_rm_saleflow saleflow = listSaleFlow[i];
                        // Fresh items, gift lines, promote_flag "N" lines, po, pa, ds, da and dd
                        // lines and saved lines never merge away, though a matching target line
                        // can still receive quantity.
                        if (!saleflow.IsFreshItem && saleflow.spec_flag.ToLower() != "po" && saleflow.spec_flag.ToLower() != "pa" &&
                            saleflow.spec_flag.ToLower() != "ds" && saleflow.spec_flag.ToLower() != "da" && saleflow.spec_flag.ToLower() != "dd" &&
                            saleflow.sell_way != "C" && !"N".Equals(saleflow.promote_flag) && saleflow.flow_id == 0)
                        {
                            t_rm_saleflow saleflow2 = listSaleFlow.Find(a => a.com_no != saleflow.com_no && a.item_no == saleflow.item_no && a.sale_price == saleflow.sale_price && a.plan_no == saleflow.plan_no && (a.spec_flag.ToLower()) == (saleflow.spec_flag.ToLower()) && a.dec_rate == saleflow.dec_rate && a.item_barcode == saleflow.item_barcode);
                            if (saleflow2 != null)
                            {
                                saleflow2.sale_qnty += saleflow.sale_qnty;
                                // The target is passed to ResetSaleflow after its quantity grows,
                                // before the source line is removed.
                                PromotionHelper.ResetSaleflow(saleflow2, roolBack: false);
                                LogWriter.WriteLog($"第{saleflow.com_no}行货号[{saleflow.item_no}数量{saleflow.sale_qnty}累加到第{saleflow2.com_no}行上，累加后数量{saleflow2.sale_qnty}]", true);
                                listSaleFlow.RemoveAt(i);
                            }
                        }
                    }
                    str = Newtonsoft.Json.JsonConvert.SerializeObject(listSaleFlow);
                    LogWriter.WriteLog("累加商品结束", false);
                    LogWriter.WriteLog(str, true);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrLog(ex);
            }
        }

        /// <summary>
        /// 计算促销时，更新随机码特定字段
        /// </summary>
        public bool PromUpdateRn(string branch_no, string plan_no, string row_id, string range_flag, string item_no, decimal specAmt)
        {
            // Updates the random-code record only on the server; offline it returns false and
            // changes nothing.
            if (SpContext.GetMcContext().SParam.SGConn.IsConnectServer)
            {
                return SpContext.GetMcContext().SParam.SGConn.ServerDal.PromUpdateRn(branch_no, plan_no, row_id, range_flag, item_no, specAmt);
            }

            return false;
        }

        /// <summary>
        /// Passes the IN-list text straight to PromoteBll.
        /// </summary>
        public List<string> GetVipSpecList(string whereIn)
        {
            return _promoteBll.GetVipSpecList(whereIn);
        }
    }
}
