/*
 * Recalculates how much of an order is covered by newly selected gift certificates of one kind,
 * chosen by the option code. ReCalcAmt stores the option, then ResetPayRealAmtForType runs
 * GetDeductionAmt twice: once with the certificates already paid and once with those plus the new
 * selection. The rise in deduction between the two runs is taken off the amount still owed.
 * GetDeductionAmt changes the certificate objects it is given, and the caller then reads those
 * changed values. The option is kept in a field, so it must be set before either private method
 * runs.
 */
using Newtonsoft.Json;
using PubConsole.Gift;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PubConsole
{
    public class TypeStrategy: IStrategy
    {
        /// <summary>
        /// Set only by ReCalcAmt; read by both private methods to filter certificates and to pick
        /// the matching rule.
        /// </summary>
        private GiftOption _option;
        public BaseResponse<T> ReCalcAmt<T>(GiftOption option)
        {
            _option = option;
            BaseResponse<decimal> res = ResetPayRealAmtForType(option.giftUse, option.listSelected, option.needPayAmt);
            // Only Code, Success and Msg are carried over; the computed amounts are written onto
            // option.giftUse instead.
            return new BaseResponse<T> { Code= res.Code, Success=res.Success,Msg=res.Msg};
        }

        private BaseResponse<decimal> ResetPayRealAmtForType(G_giftuse _giftUse, List<G_giftInfo> listSelected, decimal needPayAmt)
        {
            LogWriter.WriteLog(string.Format("ResetPayRealAmtForType#1:{0}", JsonConvert.SerializeObject(_giftUse)));
            LogWriter.WriteLog(string.Format("ResetPayRealAmtForType#2:{0}", JsonConvert.SerializeObject(listSelected)));

            var listAll=listSelected.Select(gift =>
            {
                return gift.AutoCopy<G_giftInfo, G_giftInfoCalc>();
            }).ToList();

            var res = new BaseResponse<decimal> { Success = true, Code = 1 };
            try
            {
                if (listAll==null)
                {
                    res.Code = 0;
                    return res;
                }
                // Code 0 with Success still true means nothing of this option was selected, so
                // there was nothing to recalculate.
                List<G_giftInfoCalc> listTypeGift = listAll.FindAll(t => t.itemselected == _option.option);
                if (listTypeGift.Count == 0)
                {
                    res.Code = 0;
                    return res;
                }

                // Certificates of this option cannot be paid together with certificates of any
                // other option.
                List<G_giftInfoCalc> listOtherGift = listAll.FindAll(t => t.itemselected != _option.option);
                if (listTypeGift.Count > 0 && listOtherGift.Count > 0)
                {
                    res.Success = false;
                    res.Msg = string.Format("线上类别券[{0}]暂不允许和其他券[{1}]混合支付。\r\n不同类型的券请分开支付。", string.Join(",", listTypeGift.Select(b => b.giftcert_no)), string.Join(",", listOtherGift.Select(c => c.giftcert_no)));
                    return res;
                }
                // Rebuilds the entries already paid with this option as calc objects, using each
                // paid amount as the balance.
                List<G_giftInfoCalc> listOldcal = new List<G_giftInfoCalc>();
                if (_giftUse.listPay != null)
                {
                    foreach (var item in _giftUse.listPay.FindAll(t => t.itemselected == _option.option))
                    {
                        var gift = new G_giftInfoCalc();
                        gift.giftcert_no = item.card_no;
                        gift.itemtypes = item.itemtypes;
                        gift.giftcert_amt = item.payAmt;
                        gift.itemselected = item.itemselected;
                        listOldcal.Add(gift);
                    }
                }

                decimal beforeAmt = GetDeductionAmt(_giftUse, listOldcal.CopyType<List<G_giftInfoCalc>>());
                var listAllNew = new List<G_giftInfoCalc>();
                listAllNew.AddRange(listOldcal);
                listAllNew.AddRange(listTypeGift);

                // This run changes giftcert_amt, RealAmt and memo on the listTypeGift objects, and
                // later steps read those RealAmt values.
                decimal afterAmt = GetDeductionAmt(_giftUse, listAllNew);
                LogWriter.WriteLog(string.Format("{0}:beforeAmt,{1}:afterAmt,", beforeAmt, afterAmt));
                // Example: before 30 and after 130 give 100. A result of zero or less means the
                // new certificates cover no remaining sales.
                decimal deductionAmt = afterAmt - beforeAmt;
                if (deductionAmt <= 0)
                {
                    res.Success = false;
                    res.Msg = "类别券无法使用/销售的商品已经被抵扣完毕，无须再选择类别券支付。";
                    return res;
                }

                var list = (from u1 in _giftUse.listGift
                            join u2 in listTypeGift on u1.giftcert_no equals u2.giftcert_no
                            select new MatchedGift<G_giftInfoCalc>(u2)).ToList();

                foreach (var u in list)
                {
                    // A selected certificate that received nothing in the run is reported as an
                    // extra choice.
                    if (u.gift.RealAmt == 0)
                    {
                        res.Success = false;
                        res.Msg = "选中的礼券总金额已超出，存在多余选项请确认！";
                        return res;
                    }
                }
                if (listTypeGift.Count == 1)
                {
                    _giftUse.use_amt = listTypeGift[0].RealAmt;
                }

                foreach (var pay in _giftUse.listGift)
                {
                    G_giftInfoCalc x = listTypeGift.Find(t => t.giftcert_no == pay.giftcert_no);

                    if (x != null)
                    {
                        pay.giftcert_amt = x.RealAmt;
                    }
                }

                // Example: if 80 is still owed and the deduction is 100, then 80 is deducted and
                // needPayAmt becomes 0.
                deductionAmt = Math.Min(deductionAmt, needPayAmt);

                _giftUse.needPayAmt = needPayAmt - deductionAmt;
            }
            catch (Exception ex)
            {
                LogWriter.WriteErrLog(ex);
                res.Success = false;
                res.Msg = ex.Message;
            }
            return res;
        }

        /// <summary>
        /// Spends the certificate balances across sales grouped by item class, largest group total
        /// first, and returns the total applied. Each gift's giftcert_amt goes down and its RealAmt
        /// goes up.
        /// </summary>
        private decimal GetDeductionAmt(G_giftuse _giftUse, List<G_giftInfoCalc> lstSltGift)
        {
            if (lstSltGift == null || lstSltGift.Count == 0) { return 0; }
            foreach (G_giftInfoCalc giftInfo in lstSltGift)
            {
                giftInfo.memo = "0";
            }
            IEnumerable<GroupAmt> lst = (from c in _giftUse.listSaleFlow
                                         group c by c.item_clsno into d
                                         select new GroupAmt
                                         {
                                             item = d.Key,
                                             total = d.Sum(x => x.sale_money)
                                         });
            lst = lst.OrderByDescending(a => a.total);
            // The list is materialized here so that the changes to total and itemAmt made in the
            // loop stay on the same objects that are summed at the end.
            var ent = lst.ToList();
            foreach (GroupAmt item in ent)
            {
                //option=1 线上礼券支付,lstSltGift中全为类别券
                var listShare = (_option.option == "1") ? lstSltGift.FindAll(t => (GetListTypeGift(t.itemtypes).Exists(item_clsno => item.item.StartsWith(item_clsno))) && t.giftcert_amt > 0) : null;
                if (_option.option == "5")
                {
                    // Option "5" takes the opposite rule to option "1": only certificates with no
                    // class prefix matching this group.
                    listShare = lstSltGift.Where(gift => !GetListTypeGift(gift.itemtypes).Any(clsno => item.item.StartsWith(clsno))).
                        Where(gift => gift.giftcert_amt > 0).
                        ToList();
                }

                if (listShare.Count == 0) { continue; }

                // Certificates already used in an earlier group (memo "1") are spent first, then
                // those listing more class prefixes.
                var listT = listShare.OrderByDescending(t => t.memo).ThenByDescending(t => GetListTypeGift(t.itemtypes).Count());
                decimal itemAmt = 0;
                foreach (var gift in listT)
                {
                    // Example: group total 50 and a certificate balance of 60 give a payment of
                    // 50. The certificate keeps 10 for the next group.
                    decimal payAmt = Math.Min(gift.giftcert_amt, item.total);
                    gift.giftcert_amt -= payAmt;
                    gift.RealAmt += payAmt;
                    gift.memo = "1";
                    item.total -= payAmt;
                    itemAmt += payAmt;
                    if (item.total <= 0)
                    {
                        break;
                    }
                }
                item.itemAmt = itemAmt;
            }

            var res = ent.Sum(t => t.itemAmt);
            return res;
        }

        /// <summary>
        /// Splits a class list into prefixes. "01,02," gives ["01","02"], and "01|02" gives the
        /// same. If the string contains any '|', the commas inside it are not treated as
        /// separators.
        /// </summary>
        private List<string> GetListTypeGift(string itemtypes)
        {
            if (string.IsNullOrWhiteSpace(itemtypes))
            {
                return new List<string>();
            }

            if (itemtypes.Substring(itemtypes.Length - 1) == ",")
            {
                itemtypes = itemtypes.Substring(0, itemtypes.Length - 1);
            }

            var arrSeparator = ',';
            if (itemtypes.Contains("|"))
            {
                arrSeparator = '|';
            }

            var list = new List<string>(itemtypes.Split(arrSeparator));

            return list;
        }
    }
}
