/*
 * Builds the member sales-by-brand report. POS payment, sale-line and flow rows are joined on
 * pos_no, and only payment rows with flow_id 1 and flows that carry a member card number are kept.
 * The result is summed per card number and item brand. Each optional filter adds its SQL fragment
 * and its parameter together, so the text and the parameter list always name the same parameters.
 * All fragments are joined into one string that fills {0} right after WHERE 1 = 1. No totals
 * expression is supplied, and rows sort by card_no by default.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Newtonsoft.Json.Linq;

using CSock.Dependency;

using EVMETOR.Core.Data;
using EVMETOR.Core.Data.Flying;

using EVMETOR.SH.Trans.Contracts.DTO.Rtm;
using EVMETOR.SH.Trans.Contracts.Socket.Rtm;
using System.Data;

namespace JALVINO.SH.Service.Socket.Rtm
{
    [SockService]
    public class RptMemberBrandSaleSummeryService : BaseRequestService<RptMemberBrandSaleSummeryDTO>, IRptMemberBrandSaleSummeryService
    {
        protected override string DefaultSortField
        {
            get { return "card_no"; }
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, out List<FakeParameter> parameters)
        {
            parameters = new List<FakeParameter>();
            // Quantity and money are multiplied by -1 when sell_way is 'B', so those rows
            // subtract. For example, 3 sold and a 'B' row of 1 for the same card and brand give
            // sale_qnty 2. The LEFT JOIN keeps sale lines whose item is missing from
            // t_bd_item_info, and they group under a NULL brand.
            var sb = new StringBuilder(@"
				SELECT  t3.vip_no AS card_no
					,RTRIM(t4.item_brand) AS item_brand
					,sum(isnull(t2.sale_qnty, 0) * CASE 
							WHEN t1.sell_way = 'B'
								THEN - 1
							ELSE 1
							END) AS sale_qnty
					,sum(isnull(t2.sale_money, 0) * CASE 
							WHEN t1.sell_way = 'B'
								THEN - 1
							ELSE 1
							END) AS sale_amount
				FROM t_rm_pospay AS t1
				INNER JOIN t_rm_possale AS t2 ON t2.pos_no = t1.pos_no
				INNER JOIN t_rm_posflow AS t3 ON t3.pos_no = t2.pos_no
				LEFT JOIN t_bd_item_info AS t4 ON t4.item_no = t2.item_no
				WHERE 1 = 1 {0}
					AND t1.flow_id = 1 
					AND isnull(t3.vip_no, '') <> ''
				GROUP BY t3.vip_no
					,t4.item_brand");
            // Despite its name, this string gathers every optional filter, not only the branch
            // filter.
            var filters = string.Empty;
            if (conditions.ContainsKey("branch_no"))
            {
                var tempBranchNo = conditions["branch_no"].ToObject<string>();
                // A blank or whitespace branch_no adds no filter and no parameter.
                if (!string.IsNullOrWhiteSpace(tempBranchNo))
                {
                    var arrBranchNo = tempBranchNo.Split(',');
                    // A single code without commas becomes one prefix match on @branch_no.
                    if (arrBranchNo.Length == 1)
                    {
                        filters += " AND t3.branch_no LIKE @branch_no ";
                        parameters.Add(new FakeMsSqlParameter("@branch_no", tempBranchNo + "%") { SqlDbType = SqlDbType.VarChar });
                    }
                    else
                    {
                        var strBranchNo = string.Empty;
                        // Several codes become ORed prefix matches inside one parenthesised group.
                        // For example, "0001,0002" yields t3.branch_no LIKE @branch_no_0 or
                        // t3.branch_no LIKE @branch_no_1, with the values "0001%" and "0002%".
                        // Entries are not trimmed, so a space after a comma stays in the pattern.
                        for (var i = 0; i < arrBranchNo.Length; i++)
                        {
                            if (i == 0)
                            {
                                strBranchNo += string.Format(" t3.branch_no LIKE @branch_no_{0} ", i);
                            }
                            else
                            {
                                strBranchNo += string.Format(" or t3.branch_no LIKE @branch_no_{0} ", i);
                            }
                            parameters.Add(new FakeMsSqlParameter("@branch_no_" + i, arrBranchNo[i] + "%") { SqlDbType = SqlDbType.VarChar });
                        }
                        filters = filters + " AND ( " + strBranchNo + ")  ";
                    }
                }
            }
            // The range is inclusive at both ends, and it is applied only when both dates are
            // present.
            if (conditions.ContainsKey("beginDate") && conditions.ContainsKey("endDate"))
            {
                filters += " AND t3.oper_date >= @beginDate AND t3.oper_date <= @endDate ";
                parameters.Add(new FakeMsSqlParameter("@beginDate", conditions["beginDate"].ToObject<DateTime>()) { SqlDbType = SqlDbType.DateTime });
                parameters.Add(new FakeMsSqlParameter("@endDate", conditions["endDate"].ToObject<DateTime>()) { SqlDbType = SqlDbType.DateTime });
            }
            if (conditions.ContainsKey("card_id"))
            {
                // The card_id condition is matched as a prefix against t3.vip_no.
                var tempCardNo = conditions["card_id"].ToObject<string>();
                if (!string.IsNullOrWhiteSpace(tempCardNo))
                {
                    filters += " AND t3.vip_no LIKE @card_id ";
                    parameters.Add(new FakeMsSqlParameter("@card_id", tempCardNo + "%") { SqlDbType = SqlDbType.VarChar });
                }
            }
            if (conditions.ContainsKey("item_clsno"))
            {
                // The category and brand filters test the joined item row. When either is set,
                // sale lines with no item row drop out, because NULL LIKE is never true.
                var tempItemCategoryNo = conditions["item_clsno"].ToObject<string>();
                if (!string.IsNullOrWhiteSpace(tempItemCategoryNo))
                {
                    filters += " AND t4.item_clsno LIKE @item_clsno ";
                    parameters.Add(new FakeMsSqlParameter("@item_clsno", tempItemCategoryNo + "%") { SqlDbType = SqlDbType.VarChar });
                }
            }
            if (conditions.ContainsKey("item_brand"))
            {
                var tempItemBrand = conditions["item_brand"].ToObject<string>();
                if (!string.IsNullOrWhiteSpace(tempItemBrand))
                {
                    filters += " AND t4.item_brand LIKE @item_brand ";
                    parameters.Add(new FakeMsSqlParameter("@item_brand", tempItemBrand + "%") { SqlDbType = SqlDbType.VarChar });
                }
            }
            if (conditions.ContainsKey("oper_id"))
            {
                // oper_id is a prefix match on the flow's operator, and blank values are ignored.
                var tempOperId = conditions["oper_id"].ToObject<string>();
                if (!string.IsNullOrWhiteSpace(tempOperId))
                {
                    filters += " AND t3.oper_id LIKE @oper_id ";
                    parameters.Add(new FakeMsSqlParameter("@oper_id", tempOperId + "%") { SqlDbType = SqlDbType.VarChar });
                }
            }
            return string.Format(sb.ToString(), filters);
        }

        protected override string GetSumSqlString(Dictionary<string, JToken> conditions)
        {
            // The empty string means this report supplies no totals expression.
            return string.Empty;
        }
    }
}
