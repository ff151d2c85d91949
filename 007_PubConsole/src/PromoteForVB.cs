/*
 * Applies a class/brand discount to a ticket: up to reach_val units of matching lines get
 * source_price times add_val, highest-priced lines first. Plan rows give class or brand prefixes
 * (or ALL); a line crossing the quota is split, and the excess copies are collected and appended
 * at the end.
 */
namespace PubConsole
{
    using System;
    using System.Collections.Generic;
    using System.Data;

    internal class PromoteForVB
    {
        /// <summary>
        /// Reads add_val, reach_val and sheet_no from the first row only, so dtPlans must hold at
        /// least one row; listSaleFlow is also re-sorted in place.
        /// </summary>
        public void ExecResultVB(List<t_rm_saleflow> listSaleFlow, DataTable dtPlans)
        {
            decimal dConVal = SISString.TryDec(dtPlans.Rows[0]["add_val"]);
            decimal dReachVal = SISString.TryDec(dtPlans.Rows[0]["reach_val"]);//有效数量
            string sheetno = dtPlans.Rows[0]["sheet_no"].ToString().Trim();

            bool needBoth = false;
            DataRow[] clsRows = dtPlans.Select(" item_no<>'ALL' and price_type='c'  ");
            DataRow[] brandRows = dtPlans.Select(" item_no<>'ALL' and price_type='b'  ");
            // When the plan names both specific classes and specific brands, a line must match one
            // of each; otherwise either match is enough.
            if ((clsRows.Length > 0) && (brandRows.Length > 0))
            {
                needBoth = true;
            }

            List<t_rm_saleflow> list = new List<t_rm_saleflow>();
            // Descending by sale_price so the quota is spent on the most expensive lines.
            listSaleFlow.Sort((a, b) =>
            {
                return b.sale_price.CompareTo(a.sale_price);
            });

            foreach (t_rm_saleflow sale in listSaleFlow)
            {
                if (dReachVal <= 0m)
                {
                    break;
                }
                if (((sale.sell_way == "C") || sale.promote_flag.Equals("N")))
                {
                    continue;
                }
                // Example: source_price 10 and add_val 0.8 give 8; a line already at 7 is skipped
                // since the discount would raise it.
                decimal resultPrice = sale.source_price * dConVal;
                if (resultPrice > sale.sale_price)
                {
                    continue;
                }
                bool clsMatch = false;
                bool brandMatch = false;
                foreach (DataRow row in dtPlans.Rows)
                {
                    string priceType = row["price_type"].ToString().Trim().ToUpper();
                    string itemNo = row["item_no"].ToString().Trim().ToUpper();
                    // Prefix match: item_no 01 covers class 0101, and ALL covers every class.
                    if ((priceType == "C") && ((itemNo == "ALL") || sale.item_clsno.ToUpper().StartsWith(itemNo)))
                    {
                        clsMatch = true;
                    }
                    if ((priceType == "B") && ((itemNo == "ALL") || sale.item_brand.ToUpper().StartsWith(itemNo)))
                    {
                        brandMatch = true;
                    }
                }
                bool matched = false;
                if (needBoth && (clsMatch != false) && (brandMatch != false))
                {
                    matched = true;
                }
                else if (!needBoth && (clsMatch || brandMatch))
                {
                    matched = true;
                }
                if (matched)
                {
                    // Example: reach_val 3 and a line of 5 give 3 at the new price and a reset
                    // clone of 2; the quota then reaches 0 and the loop breaks at the next line.
                    if (sale.sale_qnty > dReachVal)
                    {
                        t_rm_saleflow item = sale.Clone() as t_rm_saleflow;
                        item.flow_id = 0M;
                        item.sale_qnty = sale.sale_qnty - dReachVal;
                        sale.sale_qnty = dReachVal;
                        PromotionHelper.ResetSaleflow(item, false);
                        list.Add(item);
                    }
                    PromotionHelper.SetResultToSaleflow(sale, resultPrice, sheetno,2);
                    dReachVal -= sale.sale_qnty;
                }
            }
            // Clones are added only after the foreach, since adding to listSaleFlow while
            // enumerating it would throw.
            if ((list != null) && (list.Count > 0))
            {
                foreach (t_rm_saleflow splitSale in list)
                {
                    listSaleFlow.Add(splitSale);
                }
            }
        }
    }
}
