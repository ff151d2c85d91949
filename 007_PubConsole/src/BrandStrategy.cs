/*
 * Works out how much of a sale the selected online brand gift certificates can cover, and writes
 * the results back into the shared G_giftuse. ReCalcAmt passes the option to
 * ResetPayRealAmtForBrand, which rejects brand certificates (itemselected "4") mixed with any
 * other kind. It then calls GetDeductionAmt twice: once for brand payments already in listPay, and
 * once for those payments plus the new selection. The difference between the two results is the
 * new deduction. The second pass also fills RealAmt on the selected certificates, and that value
 * is copied into listGift and use_amt before needPayAmt is reduced.
 */
using Newtonsoft.Json;
using PubConsole.Gift;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PubConsole
{
    public class BrandStrategy : IStrategy
    {
        /// <summary>
        /// Only Code, Msg and Success cross into the generic response. The recalculated amounts
        /// reach the caller through in-place changes to the objects in option.giftUse.
        /// </summary>
        public BaseResponse<T> ReCalcAmt<T>(GiftOption option)
        {
            BaseResponse<decimal> response = ResetPayRealAmtForBrand(option.giftUse, option.listSelected, option.needPayAmt);

            return new BaseResponse<T>() { Code=response.Code,Msg=response.Msg,Success=response.Success};

        }

        /// <summary>
        /// 计算抵扣支付的方式--条目计算
        /// </summary>
        private BaseResponse<decimal> ResetPayRealAmtForBrand(G_giftuse _giftUse, List<G_giftInfo> listSelected, decimal needPayAmt)
        {   
            LogWriter.WriteLog(string.Format("ResetPayRealAmtForBrand#1:{0}", JsonConvert.SerializeObject(_giftUse)), false);
            LogWriter.WriteLog(string.Format("ResetPayRealAmtForBrand#2:{0}", JsonConvert.SerializeObject(listSelected)), false);
            List<G_giftInfoCalc> lstSltGift = listSelected.Select(gift =>
            {
                return gift.AutoCopy<G_giftInfo, G_giftInfoCalc>();
            }).ToList();

            BaseResponse<decimal> result = new BaseResponse<decimal>();
            result.Success = true;
            result.Code = 1;
            try
            {
                if (lstSltGift == null)
                {
                    result.Code = 0;
                    return result;
                }
                // With no brand certificate selected, the method returns Code 0 with Success still
                // true and leaves giftUse untouched.
                List<G_giftInfoCalc> lstSltGiftBrand = lstSltGift.FindAll(t => { return t.itemselected == "4"; });
                if (lstSltGiftBrand.Count == 0)
                {
                    result.Code = 0;
                    return result;
                }
                List<G_giftInfoCalc> lstSltGiftOther = lstSltGift.FindAll(t => { return t.itemselected != "4"; });
                if (lstSltGiftBrand.Count > 0 && lstSltGiftOther.Count > 0)
                {
                    result.Success = false;
                    result.Msg = string.Format("线上品牌券[{0}]暂不允许和其他券[{1}]混合支付。\r\n不同类型的券请分开支付。", string.Join(",", lstSltGiftBrand.Select(b => b.giftcert_no)), string.Join(",", lstSltGiftOther.Select(c => c.giftcert_no)));
                    return result;
                }


                //品牌商品原已支付金额的计算

                List<G_giftInfoCalc> lstTmpGift = new List<G_giftInfoCalc>();

                // Brand payments already recorded are rebuilt as certificates whose balance is the
                // amount they paid, so their deduction can be replayed against the current sale
                // lines.
                if (_giftUse.listPay != null)
                    foreach (var pay in _giftUse.listPay.FindAll(t => { return t.itemselected == "4"; }))//找出所有品牌商品
                    {
                        G_giftInfoCalc t = new G_giftInfoCalc();
                        t.giftcert_no = pay.card_no;
                        t.itembrandnos = pay.itembrandnos;
                        t.giftcert_amt = pay.payAmt;
                        t.itemselected = pay.itemselected;
                        lstTmpGift.Add(t);
                    }
                // GetDeductionAmt lowers giftcert_amt on the objects it receives, so it is given
                // the SISString.CopyType result here. lstTmpGift itself then goes into
                // lstAfterGift still holding the full paid amounts, ahead of the new selection, so
                // it wins ties in the deduction order.
                decimal beforeAmt = GetDeductionAmt(_giftUse, SISString.CopyType<List<G_giftInfoCalc>>(lstTmpGift));
                List<G_giftInfoCalc> lstAfterGift = new List<G_giftInfoCalc>();
                lstAfterGift.AddRange(lstTmpGift);

                //品牌商品当前选中金额的计算
                lstAfterGift.AddRange(lstSltGiftBrand);

                decimal afterAmt = GetDeductionAmt(_giftUse, lstAfterGift);
                LogWriter.WriteLog(string.Format("{0}:beforeAmt,{1}:afterAmt,", beforeAmt, afterAmt), false);
                // Example: beforeAmt 70 and afterAmt 130 give useAmt 60, the extra amount the new
                // selection deducts.
                decimal useAmt = afterAmt - beforeAmt;

                if (useAmt <= 0)
                {
                    result.Success = false;
                    result.Msg = "销售的品牌商品已经被抵扣完毕，无须再选择品牌券支付。";
                    return result;
                }
                //匹配选中状态并计算出正确的金额
                List<MatchedGift<G_giftInfoCalc>> matchedBrandGifts = _giftUse.listGift.Join(
                lstSltGiftBrand, u1 => u1.giftcert_no, u2 => u2.giftcert_no, (u1, u2) => new MatchedGift<G_giftInfoCalc>(u2)).ToList();

                // A selected certificate that is present in listGift but got no RealAmt in the
                // second pass adds nothing, so the whole selection is rejected.
                foreach (var g in matchedBrandGifts)
                {
                    if (g.gift.RealAmt == 0)
                    {
                        result.Success = false;
                        result.Msg = "选中的礼券总金额已超出，存在多余选项请确认！";
                        return result;
                    }
                }
                //对使用金额进行更新
                if (lstSltGiftBrand.Count == 1)
                {
                    _giftUse.use_amt = lstSltGiftBrand[0].RealAmt;
                }

                foreach (var pay in _giftUse.listGift)
                {
                    var findGift = lstSltGiftBrand.Find(t => { return t.giftcert_no == pay.giftcert_no; });

                    if (findGift != null)
                    {
                        pay.giftcert_amt = findGift.RealAmt;
                    }
                }
                // The deduction is capped by what is still owed; e.g. useAmt 60 against needPayAmt
                // 50 leaves giftUse.needPayAmt at 0.
                useAmt = Math.Min(useAmt, needPayAmt);
                _giftUse.needPayAmt = needPayAmt - useAmt;
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrLog(ex);
                result.Success = false;
                result.Msg = ex.Message;
            }
            return result;
        }



        /// <summary>
        /// 获得使用的抵扣支付总金额
        /// </summary>
        private decimal GetDeductionAmt(G_giftuse _giftUse, List<G_giftInfoCalc> lstSltGift)
        {

            if (lstSltGift == null || lstSltGift.Count == 0)
            {
                return 0;
            }
            foreach (G_giftInfoCalc gift in lstSltGift)
            {
                gift.memo = "0";//表示可以用
            }

            // Sale lines are summed per item_brand, and brands are handled from the largest total
            // down. Example: brand A totals 100 and B totals 50; certificate X lists "A,B" with 80
            // and Y lists "B" with 60. A takes 80 from X. B skips the spent X and takes 50 from Y.
            // The result is 130.
            var query = _giftUse.listSaleFlow.GroupBy(c => c.item_brand).Select(d =>
            {
                return new GroupAmt()
                {
                    item = d.Key,
                    total = d.Sum(x => x.sale_money)
                };
            });

            query = query.OrderByDescending(a => { return a.total; });
            var lstItem = query.ToList();

            foreach (var item in lstItem)
            {
                List<G_giftInfoCalc> lstTmpGift = lstSltGift.FindAll(t => GetListTypeGift(t.itembrandnos).Contains(item.item) && t.giftcert_amt > 0);
                if (lstTmpGift.Count == 0)
                {
                    continue;
                }

                // Descending memo puts certificates already drawn on for an earlier brand ("1")
                // ahead of unused ones ("0"). Among equals, certificates listing more brands come
                // first.
                var lstTmpGiftOrder = lstTmpGift.OrderByDescending(t => { return t.memo; }).ThenByDescending(t => { return GetListTypeGift(t.itembrandnos).Count(); });

                decimal itemAmt = 0;//此商品共消耗券金额

                foreach (G_giftInfoCalc g in lstTmpGiftOrder)
                {
                    // Each certificate gives the lesser of its balance and what the brand still
                    // needs. The loop stops once the brand is covered, so later certificates keep
                    // their balance.
                    decimal thisAmt = Math.Min(g.giftcert_amt, item.total);//此次扣除的券金额

                    g.giftcert_amt -= thisAmt;
                    g.RealAmt += thisAmt;
                    g.memo = "1";//表示已经扣除一次

                    item.total -= thisAmt;

                    itemAmt += thisAmt;

                    if (item.total <= 0)
                    {
                        break;
                    }
                }

                item.itemAmt = itemAmt;
            }

            decimal countAmt = lstItem.Sum(t => { return t.itemAmt; });
            return countAmt;
        }

        /// <summary>
        /// Null or blank input gives an empty list. One trailing comma is dropped, then the text is
        /// split on '|' if it contains one, otherwise on ','. Example: "A,B," gives [A, B], while
        /// "A|B,C" gives [A, B,C].
        /// </summary>
        private List<string> GetListTypeGift(string itembrandnos)
        {
            if (string.IsNullOrWhiteSpace(itembrandnos))
            {
                return new List<string>();
            }
            if (itembrandnos.Substring(itembrandnos.Length - 1) == ",")
            {
                itembrandnos = itembrandnos.Substring(0, itembrandnos.Length - 1);
            }
            char spliter = ',';
            if (itembrandnos.Contains("|"))
            {
                spliter = '|';
            }
            List<string> lstItem = new List<string>(itembrandnos.Split(spliter));
            return lstItem;
        }
    }
}
