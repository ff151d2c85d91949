/*
 * Builds the default gift selection for one promotion plan when the checkout applies it. The
 * constructor first works out the greatest multiple the sale reaches. It then fetches the
 * send-detail rows through GetDataSource and the plan's gift list, and scales each gift by the
 * multiple. Next it flags the default choices under the count limits and totals quantities and
 * rounded-up multiples into the public properties. All of this runs in the constructor, so the
 * lists and totals are ready once the object exists; when is_PopSel is set, the selection step is
 * skipped and the lists stay empty.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

#endregion

namespace PubConsole.BLL
{
    internal class PromoteSelGift
    {
        private t_rm_plan_master _plan; //活动主题信息
        private int
            _maxMultiCount =
                1; //max count artifical number--force order to buy more than xx count or progressive increment

        private decimal _maxGiftCount; //最大礼品个数
        /// <summary>
        /// When true, default selection flags only the first send row, and always only the first
        /// gift; see the selection branches below.
        /// </summary>
        private bool _IsNotPosCxMaMultiple;
        /// <summary>
        /// True only when the plan's Multiple_Flag is "1" and its trimmed rule_no is FI, MI, FG, MG
        /// or FQ; it enables the multiple calculation and is passed on to GetSendDetail.
        /// </summary>
        private bool _FImultipleFlag = false;

        /// <summary>
        /// Set by the constructor to true when at least one send row or gift ends up flagged; stays
        /// false when is_PopSel skips selection.
        /// </summary>
        public bool isSelect;

        private readonly SpContext spCont = SpContext.GetMcContext();
        private readonly PromoteBll _promoteBll = new PromoteBll(PromotionHelper.IsItemQLocal); //促销规则业务类
        private readonly CertificateBll_Pos _giftBll = new CertificateBll_Pos(); //促销活动业务类
        /// <summary>
        /// Selected send-detail rows, kept in table order.
        /// </summary>
        private readonly List<PromoteGift> _lstPromoteGift = new List<PromoteGift>();
        /// <summary>
        /// Every send-detail row sorted by sale_price from high to low, whether selected or not;
        /// filled only when is_SelfPos is set.
        /// </summary>
        private readonly List<PromoteGift> _lstPromoteGiftZZ = new List<PromoteGift>();

        /// <summary>
        /// Default number of flagged rows and gifts, used when neither the first-only rule nor an
        /// et_give_qty limit applies.
        /// </summary>
        private decimal _gift_num = 1;
        /// <summary>
        /// Starts true; cleared when the reachable multiple exceeds 1 or when Pos_cx_num_modify is
        /// on.
        /// </summary>
        private bool _readonly = true;

        private decimal _itemQty;
        private decimal _itemMultiple;
        private decimal _giftMultiple;
        private decimal _giftQty;

        private decimal _bak_real_qty = 1;

        public List<PromoteGift> LstPromoteGift
        {
            get { return _lstPromoteGift; }
        }

        public List<PromoteGift> LstPromoteGiftZZ
        {
            get { return _lstPromoteGiftZZ; }
        }

        public decimal MaxGiftCount
        {
            get { return _maxGiftCount; }
        }

        /// <summary>
        /// Sum of real_qty over the selected send rows.
        /// </summary>
        public decimal ItemQty
        {
            get { return _itemQty; }
            set { _itemQty = value; }
        }

        /// <summary>
        /// Selected real_qty total divided by the base_real_qty total, rounded up.
        /// </summary>
        public decimal ItemMultiple
        {
            get { return _itemMultiple; }
            set { _itemMultiple = value; }
        }

        /// <summary>
        /// Selected gift Qty total divided by the Base_Qty total, rounded up.
        /// </summary>
        public decimal GiftMultiple
        {
            get { return _giftMultiple; }
            set { _giftMultiple = value; }
        }

        /// <summary>
        /// Sum of the scaled Qty over the selected gifts.
        /// </summary>
        public decimal GiftQty
        {
            get { return _giftQty; }
            set { _giftQty = value; }
        }


        /// <summary>
        /// multiCount scales gift quantities and send details and may be replaced by the reachable
        /// multiple below; gift_num is the default selection count.
        /// </summary>
        public PromoteSelGift(t_rm_plan_master master, int multiCount, bool IsNotPosCxMaMultiple, decimal gift_num)
            : base()
        {
            _plan = master;

            _FImultipleFlag = master.Multiple_Flag.Equals("1")
                              &&
                              (master.rule_no.Trim() == "FI" || master.rule_no.Trim() == "MI" || master.rule_no.Trim() == "FG"
                              || master.rule_no.Trim() == "MG" || master.rule_no.Trim() == "FQ");

            if (_FImultipleFlag)
            {
                if (master.rule_no.Trim() == "MG" || master.rule_no.Trim() == "FG")
                {
                    // For MG and FG the multiple comes from sold quantity: SaleQty 7 with
                    // Buy_Qty_Money 3 gives (int)2.33 = 2. Both values must be positive, otherwise
                    // _maxMultiCount stays 1.
                    if (master.SaleQty > 0 && master.Buy_Qty_Money > 0)
                        _maxMultiCount = (int)(master.SaleQty / master.Buy_Qty_Money);
                }
                else
                {
                    // Other rules use the sold amount instead: SaleAmt 250 with Buy_Qty_Money 100
                    // gives 2.
                    if (master.SaleAmt > 0 && master.Buy_Qty_Money > 0)
                        _maxMultiCount = (int)(master.SaleAmt / master.Buy_Qty_Money); //最大可达倍数
                }

                // With no increment step, FG and FI always use the full reachable multiple instead
                // of the one passed in; this check compares rule_no without trimming it.
                if (master.Add_Qty_Money == 0)
                {//加增0时
                    if (master.rule_no == "FG" || master.rule_no == "FI")
                    {//不可小于1倍数
                        multiCount = _maxMultiCount;
                    }
                }

                if (_maxMultiCount > 1)
                {//能小于1倍数
                    _readonly = false;
                }
                else
                {//不可小于1倍数
                    _readonly = true;
                }
            }

            // This system setting lets the cashier edit quantities whatever the multiple.
            if (spCont.SParam.Pos_cx_num_modify)
            {
                _readonly = false;
            }

            _IsNotPosCxMaMultiple = IsNotPosCxMaMultiple;
            _gift_num = gift_num;

            // et_give_qty caps how many rows and gifts are flagged by default; 0 means no cap.
            _maxGiftCount = master.et_give_qty;


            DataTable dtSend = new DataTable();
            List<t_rm_plan_gift> lstGift = new List<t_rm_plan_gift>();

            // Fetched with multiCount as possibly adjusted above.
            dtSend = GetDataSource(master, multiCount);

            // An MG plan that arrives with no gifts loads them by plan_no, and each one is marked
            // with rule MG.
            if (master.rule_no == "MG" && master.GiftList.Count == 0)
            {
                master.GiftList = _promoteBll.GetPlanDetailGift(master.plan_no);

                foreach (var gift in master.GiftList)
                {
                    gift.RuleNo = "MG";
                }
            }

            if (master.GiftList.Count > 0)
            {
                // Type names are looked up once for the distinct gift types. A null result is
                // treated as an empty list, so every gift then gets an empty TypeName.
                List<t_rm_gift_type> types = _giftBll.GetGiftTypes(master.GiftList.Select(gift => gift.Type).Distinct().ToArray()) ?? new List<t_rm_gift_type>();

                foreach (var gift in master.GiftList)
                {
                    t_rm_gift_type giftType = types.FirstOrDefault(gType => gType.gift_type_id == gift.Type);
                    gift.TypeName = giftType == null ? "" : giftType.gift_type_name;

                    // Base_Qty keeps the per-multiple quantity before Qty is scaled: Qty 2 with
                    // multiCount 3 gives Base_Qty 2 and Qty 6.
                    gift.Base_Qty = gift.Qty;

                    gift.Qty = gift.Qty * multiCount;
                }


                // lstGift is the same list object as master.GiftList, so the flags set below land
                // on the plan's own gifts.
                lstGift = master.GiftList;
            }

            // With is_PopSel set, no default selection is made here.
            if (!spCont.SParam.is_PopSel)
            {
                #region

                // The column is added when GetSendDetail did not supply it, so the flags below can
                // be written.
                if (!dtSend.Columns.Contains("select_flag"))
                    dtSend.Columns.Add("select_flag", typeof(string));

                //是否指定默认勾选活动
                int giftNum = 0;
                // Row flags go in this order: first row only; else the first _gift_num rows; else
                // the first et_give_qty rows; else all rows. With 5 rows and _gift_num 2, rows 0
                // and 1 are flagged.
                if (_IsNotPosCxMaMultiple && _maxGiftCount == 0)//指定默认勾选活动--不限制赠送数量
                { //只勾选第一条
                    if (dtSend.Rows.Count > 0)
                    {
                        dtSend.Rows[0]["select_flag"] = "1";
                    }
                }
                else if (!_IsNotPosCxMaMultiple && _gift_num > 0 && _maxGiftCount == 0)//默认勾选单品券配置数量--不限制赠送数量
                {
                    //促销活动配置赠送数量  未指定默认勾选活动 
                    for (int i = 0; i < dtSend.Rows.Count; i++)
                    {
                        giftNum = i + 1;
                        if (giftNum > _gift_num)
                        {
                            break;
                        }
                        dtSend.Rows[i]["select_flag"] = "1";
                    }
                }
                else if (_maxGiftCount > 0)//指定默认勾选活动--限制赠送数量
                {
                    for (int i = 0; i < dtSend.Rows.Count; i++)
                    {
                        giftNum = i + 1;
                        if (giftNum > _maxGiftCount)
                        {
                            break;
                        }
                        dtSend.Rows[i]["select_flag"] = "1";
                    }
                }
                else//未指定默认勾选活动
                {
                    for (int i = 0; i < dtSend.Rows.Count; i++)
                    {
                        dtSend.Rows[i]["select_flag"] = "1";
                    }
                }



                int iGiftNum = 0;//
                // Gift flags follow the same order, except the first-gift-only branch applies
                // whenever _IsNotPosCxMaMultiple is true, even with a give limit set.
                if (_IsNotPosCxMaMultiple)//指定默认勾选活动
                {
                    if (lstGift.Count > 0)
                    {
                        lstGift[0].select_flag = "1";//只勾选第一条
                    }
                }
                else if (!_IsNotPosCxMaMultiple && _gift_num > 0 && _maxGiftCount == 0)//未指定默认勾选活动
                {//单品券配置--不限制赠送数量
                    for (int i = 0; i < lstGift.Count; i++)
                    {
                        iGiftNum++;
                        if (iGiftNum > _gift_num)
                        {
                            break;
                        }
                        lstGift[i].select_flag = "1";
                    }
                }
                else if (_maxGiftCount > 0)
                {
                    for (int i = 0; i < lstGift.Count; i++)
                    {
                        iGiftNum++;
                        if (iGiftNum > _maxGiftCount)
                        {
                            break;
                        }
                        lstGift[i].select_flag = "1";
                    }
                }
                else
                {
                    for (int i = 0; i < lstGift.Count; i++)
                    {
                        lstGift[i].select_flag = "1";
                    }
                }


                isSelect = false;

                decimal tempQty = 0;
                decimal tempBaseQty = 0;

                #endregion

                // The sorted copy comes from DefaultView.ToTable, so dtSend keeps its own row
                // order for the loop below.
                if (spCont.SParam.is_SelfPos)
                {//根据金额降序排序
                    DataTable dttemp = new DataTable();
                    DataView dv = dtSend.DefaultView;
                    dv.Sort = "sale_price desc";                    

                    dttemp = dv.ToTable();
                    foreach (DataRow dr in dttemp.Rows)
                    {
                        PromoteGift promoteGift = new PromoteGift();

                        promoteGift.Item_No = dr["item_no"].TryStr();
                        promoteGift.Sale_Price = dr["sale_price"].TryDec();
                        promoteGift.Gift_Qty = dr["real_qty"].TryDec();
                        promoteGift.Base_Gift_Qty = dr["base_real_qty"].TryDec();

                        this._lstPromoteGiftZZ.Add(promoteGift);
                    }
                }


                #region
                // Selected rows are copied out and their real_qty summed. base_real_qty is summed
                // over selected rows normally, or over every row when Pos_cx_num_modify is on.
                for (int i = 0; i < dtSend.Rows.Count; i++)
                {
                    object select_flag = dtSend.Rows[i]["select_flag"];
                    if (select_flag.TryStr().Trim() == "1")
                    {
                        PromoteGift promoteGift = new PromoteGift();

                        promoteGift.Item_No = dtSend.Rows[i]["item_no"].TryStr();
                        promoteGift.Sale_Price = dtSend.Rows[i]["sale_price"].TryDec();
                        promoteGift.Gift_Qty = dtSend.Rows[i]["real_qty"].TryDec();
                        promoteGift.Base_Gift_Qty = dtSend.Rows[i]["base_real_qty"].TryDec();

                        _itemQty += dtSend.Rows[i]["real_qty"].TryDec();

                        if (!spCont.SParam.Pos_cx_num_modify)
                        { tempQty += dtSend.Rows[i]["base_real_qty"].TryDec(); }

                        this._lstPromoteGift.Add(promoteGift);
                        isSelect = true;
                    }

                    if(spCont.SParam.Pos_cx_num_modify)
                    { tempQty += dtSend.Rows[i]["base_real_qty"].TryDec(); }
                    
                }

                if (_lstPromoteGift.Count > 0)
                {
                    // Rounded up: real_qty 6 and 4 over base_real_qty 2 and 2 gives 10 / 4 = 2.5,
                    // so 3.
                    _itemMultiple = Math.Ceiling(_itemQty / tempQty);
                }

                List<t_rm_plan_gift> lstSelGift = new List<t_rm_plan_gift>();
                // Gift totals: the scaled Qty is summed for every selected gift, and Base_Qty over
                // selected gifts normally, or over every gift when Pos_cx_num_modify is on.
                for (int i = 0; i < lstGift.Count; i++)
                {
                    string select_flag = lstGift[i].select_flag;
                    if (select_flag == "1")
                    {
                        lstSelGift.Add(lstGift[i]);
                        _giftQty += lstGift[i].Qty;

                        if (!spCont.SParam.Pos_cx_num_modify)
                        { tempBaseQty += lstGift[i].Base_Qty; }

                        isSelect = true;
                    }

                    if (spCont.SParam.Pos_cx_num_modify)
                    { tempBaseQty += lstGift[i].Base_Qty; }
                }

                if (lstSelGift.Count > 0)
                {
                    // Qty 6 over Base_Qty 2 gives 3; 7 over 2 gives 3.5, rounded up to 4.
                    _giftMultiple = Math.Ceiling(_giftQty / tempBaseQty);
                }

                // The plan now carries only the selected gifts, with quantities already scaled by
                // multiCount.
                _plan.GiftList = lstSelGift;

                #endregion
            }
        }

        /// <summary>
        /// 数据集中where条件
        /// </summary>
        private DataTable GetDataSource(t_rm_plan_master master, int multiCount)
        {
            DataTable dt = new DataTable();

            // MI and MG details are looked up by plan only; other rules also pass the plan's
            // row_id.
            if (master.rule_no.Equals("MI") || master.rule_no.Equals("MG"))
            {
                dt = _promoteBll.GetSendDetail(master.plan_no, multiCount, _FImultipleFlag);
            }
            else
            {
                dt = _promoteBll.GetSendDetail(master.plan_no, master.row_id, multiCount, _FImultipleFlag);
            }

            return dt;
        }
    }
}
