/*
 * Works out how much of a sale the selected product gift certificates can cover, matching sale
 * lines by item_no against each certificate's itemsingletypes list. ReCalcAmt stores the option in
 * _option before calling ResetPayRealAmtForItem, which reads the option code from that field. The
 * deduction from earlier payments in listPay is subtracted from the deduction with the new
 * selection added. GetDeductionAmt sets RealAmt on the selected certificates along the way, and
 * those values are written into giftUse.listGift, use_amt and needPayAmt.
 */
using System.Linq;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Data;
using System;
using System.Windows.Forms;
using PubConsole.Common;
using PubConsole.Gift;

namespace PubConsole
{
    /// <summary>
    /// Item生意业务的礼券计算
    /// </summary>
    public class ItemStrategy : IStrategy
    {
        /// <summary>
        /// Set on every ReCalcAmt call and read by the filters in ResetPayRealAmtForItem, so the
        /// option code must be in place before that method runs.
        /// </summary>
        GiftOption _option;

        /// <summary>
        /// 重新计算金额。
        /// </summary>
        /// <param name="option"></param>
        /// <returns></returns>
        public BaseResponse<T> ReCalcAmt<T>(GiftOption option)
        {
            _option = option;
            var response = ResetPayRealAmtForItem(option.giftUse, option.listSelected, option.needPayAmt);
            // Only Code, Success and Msg are returned. The amounts reach the caller through
            // in-place changes to option.giftUse.
            return new BaseResponse<T>
            {
                Code = response.Code,
                Success = response.Success,
                Msg = response.Msg
            };
        }


        /// <summary>
        /// 对Item券的处理
        /// </summary>
        /// <param name="_giftUse"></param>
        /// <param name="listSelected"></param>
        /// <param name="needPayAmt"></param>
        /// <returns></returns>
        private BaseResponse<decimal> ResetPayRealAmtForItem(G_giftuse _giftUse,List<G_giftInfo> listSelected, decimal needPayAmt)
        {
            LogWriter.WriteLog(string.Format("ResetPayRealAmtForItem#1:{0}", JsonConvert.SerializeObject(_giftUse)), false);
            LogWriter.WriteLog(string.Format("ResetPayRealAmtForItem#2:{0}", JsonConvert.SerializeObject(listSelected)), false);
            var listSelect = listSelected.Select(gift => gift.AutoCopy<G_giftInfo, G_giftInfoCalc>()).ToList();

            var response = new BaseResponse<decimal>();
            response.Success = true;
            response.Code = 1;

            try
            {
                if (listSelect == null)
                {
                    response.Code = 0;
                    return response;
                }

                //今次交易的礼券为同一个option
                var listSel = listSelect.FindAll(t => t.itemselected == _option.option);
                // Certificates whose itemselected equals the option code are this strategy's kind.
                // With none selected, the result is Code 0 with Success true, and giftUse is
                // unchanged.
                if (listSel.Count == 0)
                {
                    response.Code = 0;
                    return response;
                }

                var listNotSel = listSelect.FindAll(t => t.itemselected != _option.option);

                //Item礼券不能混合支付
                if (listSel.Count > 0 && listNotSel.Count > 0)
                {
                    response.Success = false;
                    response.Msg = $"线上商品券[{string.Join(",", listSel.Select(b => b.giftcert_no))}]暂不允许和其他券[{string.Join(",", listNotSel.Select(b => b.giftcert_no))}]混合支付。\r\n不同类型的券请分开支付。";
                    return response;
                }
                

                //之前订单已使用的Item券
                var listSltGift = new List<G_giftInfoCalc>();
                // Earlier payments of this kind are rebuilt as certificates whose balance is the
                // amount they paid, so their deduction can be replayed against the current sale
                // lines.
                if (_giftUse.listPay != null)
                {
                    foreach (var pay in _giftUse.listPay.FindAll(t => t.itemselected == _option.option))
                    {
                        var g = new G_giftInfoCalc();
                        g.giftcert_no = pay.card_no;
                        g.itemsingletypes = pay.itemsingletypes;
                        g.giftcert_amt = pay.payAmt;
                        g.itemselected = pay.itemselected;
                        listSltGift.Add(g);
                    }
                }

                //判断当前支付方式是否可支付之前订单已使用的Item券
                var beforeAmt = GetDeductionAmt(_giftUse, listSltGift.CopyType());


                //根据类型排序获取实际扣减金额列表
                var l = new List<G_giftInfoCalc>();
                // GetDeductionAmt lowers giftcert_amt on the objects it receives, so beforeAmt was
                // computed on the CopyType result while these objects still hold their paid
                // amounts. Listing them first makes them win ties in the deduction order.
                l.AddRange(listSltGift);
                l.AddRange(listSel);

                //判断当前支付方式是否可支付本次选择的Item券
                var afterAmt = GetDeductionAmt(_giftUse, l);

                //判断 本次选择的Item券可支付商品金额
                LogWriter.WriteLog(beforeAmt + ":beforeAmt," + afterAmt + ":afterAmt,", false);
                // Example: beforeAmt 40 and afterAmt 100 give 60, the extra deduction from the new
                // selection. Zero or less means earlier payments already covered every matching
                // item.
                var lidcAmt = afterAmt - beforeAmt;

                if (lidcAmt <= 0)
                {
                    response.Success = false;
                    response.Msg = "销售的商品已经被抵扣完毕，无须再选择商品券支付。";
                    return response;
                }

                //检查选中礼券的实际扣减金额
                var joSelectedGift = (from u1 in _giftUse.listGift
                                        join u2 in listSel on u1.giftcert_no equals u2.giftcert_no
                                        select new MatchedGift<G_giftInfoCalc>(u2)).ToList();

                // A selected certificate found in listGift whose RealAmt is 0 had nothing left to
                // cover, so the whole selection is rejected.
                foreach (var item in joSelectedGift)
                {
                    if (item.gift.RealAmt == 0)
                    {
                        response.Success = false;
                        response.Msg = "选中的礼券总金额已超出，存在多余选项请确认！";
                        return response;
                    }
                }


                // use_amt is set only for a single selected certificate; with several, it keeps
                // its prior value.
                if (listSel.Count == 1)
                {
                    _giftUse.use_amt = listSel[0].RealAmt;
                }

                //重置实际抵扣金额
                foreach (var pay in _giftUse.listGift)
                {
                    var findGift = listSel.Find(t => t.giftcert_no == pay.giftcert_no);
                    if (findGift != null)
                    {
                        pay.giftcert_amt = findGift.RealAmt;
                    }
                }

                // The deduction is capped by the amount owed; e.g. 60 against needPayAmt 50 leaves
                // 0 owed.
                lidcAmt = Math.Min(lidcAmt, needPayAmt);
                _giftUse.needPayAmt = needPayAmt - lidcAmt;
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrLog(ex);
                response.Success = false;
                response.Msg = ex.Message;
            }



            return response;

        }

        /// <summary>
        /// 根据商品明细以及礼券可支付的商品类别，计算出可抵扣的商品金额。
        /// 金额越高的商品越先抵扣
        /// </summary>
        /// <param name="_giftUse"></param>
        /// <param name="lstSltGift"></param>
        /// <returns>抵扣的金额</returns>
        private decimal GetDeductionAmt(G_giftuse _giftUse, List<G_giftInfoCalc> lstSltGift)
        {
            if (lstSltGift == null || lstSltGift.Count == 0) { return 0; }

            foreach (var gift in lstSltGift)
            {
                //memo设置为0为还没使用过这张券
                gift.memo = "0";
            }


            //根据商品编号分组汇总金额
            var listGroupAmt = from c in _giftUse.listSaleFlow
                              group c by c.item_no into d
                              select new GroupAmt() { item = d.Key, total = d.Sum(x => x.sale_money) };

            //按商品金额降序
            listGroupAmt = listGroupAmt.OrderByDescending(a => a.total);

            // Example: item P1 totals 100 and P2 totals 30; certificate X lists "P1|P2" with 70
            // and Y lists "P2" with 50. P1 takes 70 from X. X is now 0, so P2 takes 30 from Y. The
            // result is 100, with RealAmt 70 on X and 30 on Y.
            var listGroup = listGroupAmt.ToList();

            foreach (var item in listGroup)
            {
                //根据类型找出与其配对的礼券
                var lstFind = lstSltGift.FindAll(
                    t => GetListTypeGift(t.itemsingletypes).Contains(item.item) && t.giftcert_amt > 0
                    );
                // Matching compares item_no exactly against the certificate's list, and a spent
                // certificate is skipped.
                if (lstFind.Count == 0) { continue; }

                //按扣减优先级计算。优先级采用  memo 变量的值 
                //memo 1已使用的，0未使用的
                lstFind = lstFind.OrderByDescending(t => t.memo)
                    //礼券商品类型数量降序
                    .ThenByDescending(t => GetListTypeGift(t.itemsingletypes).Count())
                    .ToList();

             

                decimal itemAmt = 0;
                //本次金额可以支付几张礼券
                foreach (var g in lstFind)
                {
                    //计算单张券可支撑金额。当前剩余金额 和 券面足额 取低
                    var mf = Math.Min(g.giftcert_amt, item.total);

                    //剩余的券
                    g.giftcert_amt = g.giftcert_amt - mf;
                    g.RealAmt += mf;

                    // Marking the certificate "1" makes it sort ahead of unused ones for later
                    // items, because "1" comes before "0" in descending order.
                    g.memo = "1";

                    //剩余的金额
                    item.total = item.total - mf;
                    itemAmt = itemAmt + mf;

                    // Once the item is covered, the remaining certificates keep their balance for
                    // lower-valued items.
                    if (item.total <= 0)
                    {
                        break;
                    }
                }


                item.itemAmt = itemAmt;
            }

            decimal total = listGroup.Sum(t => t.itemAmt);
            return total;
        }

        /// <summary>
        /// 获取itemsingletypes合法Item类型列表
        /// </summary>
        /// <param name="itemsingletypes"></param>
        /// <returns></returns>
        private List<string> GetListTypeGift(string itemsingletypes)
        {
            // Blank input gives no types. One trailing comma is dropped, then the text is split on
            // '|' if it contains one, otherwise on ','. Example: "P1,P2," gives [P1, P2], while
            // "P1|P2,P3" gives [P1, P2,P3].
            if (string.IsNullOrWhiteSpace(itemsingletypes)) { return new List<string>(); }

            if (itemsingletypes.Substring(itemsingletypes.Length -1) == ",")
            {
                itemsingletypes = itemsingletypes.Substring(0, itemsingletypes.Length - 1);
            }

            char iSplit = ',';
            if (itemsingletypes.Contains("|")) { iSplit = '|'; };

            var keys = new List<string>(itemsingletypes.Split(iSplit));
            return keys;
        }
    }
}
