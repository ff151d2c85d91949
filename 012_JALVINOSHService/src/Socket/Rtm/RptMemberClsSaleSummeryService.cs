/*
 * Builds the member sales-by-category report. It uses the same pos_no join of payment, sale-line,
 * flow and item rows, with flow_id 1 and a non-empty member card, and also drops lines with an
 * empty category. Rows are summed per four-character branch prefix and category. branch_name and
 * cls_name are returned as empty strings. Optional branch, date, card and category filters are
 * gathered into the {0} slot, each with its own parameter. There is no brand or operator filter,
 * no totals expression is supplied, and rows sort by cls_no by default.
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
    public class RptMemberClsSaleSummeryService : BaseRequestService<RptMemberClsSaleSummeryDTO>, IRptMemberClsSaleSummeryService
    {
        protected override string DefaultSortField
        {
            get { return "cls_no"; }
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, out List<FakeParameter> parameters)
        {
            parameters = new List<FakeParameter>();
            // Grouping on LEFT(branch_no,4) merges sub-branches, so codes 00010001 and 00010002
            // both count under 0001. source_amt is signed by sell_way like the other sums. It has
            // no ISNULL, so a line with a NULL quantity or source_price adds nothing, because SUM
            // skips NULLs.
            var sb = new StringBuilder(@"
				SELECT LEFT(t3.branch_no,4) AS branch_no,'' AS branch_name,t4.item_clsno as cls_no,'' AS cls_name 
					
					,sum(isnull(t2.sale_qnty, 0) * CASE 
							WHEN t1.sell_way = 'B'
								THEN - 1
							ELSE 1
							END) AS sale_qnty
					,sum(isnull(t2.sale_money, 0) * CASE 
							WHEN t1.sell_way = 'B'
								THEN - 1
							ELSE 1
							END) AS sale_amount,
							  source_amt = sum(((case t1.sell_way when 'B' then -1 else 1 end )* t2.sale_qnty*t2.source_price))
				FROM t_rm_pospay AS t1
				INNER JOIN t_rm_possale AS t2 ON t2.pos_no = t1.pos_no
				INNER JOIN t_rm_posflow AS t3 ON t3.pos_no = t2.pos_no
				LEFT JOIN t_bd_item_info AS t4 ON t4.item_no = t2.item_no

				WHERE 1 = 1 {0} 
					AND t1.flow_id = 1 
					AND isnull(t3.vip_no, '') <> ''  AND ISNULL(t4.item_clsno,'')<>''
				GROUP BY LEFT(t3.branch_no,4),t4.item_clsno");
            // This string collects every optional filter, not just the branch filter.
            var filters = string.Empty;
            if (conditions.ContainsKey("branch_no"))
            {
                var tempBranchNo = conditions["branch_no"].ToObject<string>();
                if (!string.IsNullOrWhiteSpace(tempBranchNo))
                {
                    // One code gives a single prefix match. A comma-separated list gives ORed
                    // prefix matches on @branch_no_0, @branch_no_1 and so on. Entries are not
                    // trimmed.
                    var arrBranchNo = tempBranchNo.Split(',');
                    if (arrBranchNo.Length == 1)
                    {
                        filters += " AND t3.branch_no LIKE @branch_no ";
                        parameters.Add(new FakeMsSqlParameter("@branch_no", tempBranchNo + "%") { SqlDbType = SqlDbType.VarChar });
                    }
                    else
                    {
                        var strBranchNo = string.Empty;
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
            // Inclusive at both ends, and added only when both beginDate and endDate are present.
            if (conditions.ContainsKey("beginDate") && conditions.ContainsKey("endDate"))
            {
                filters += " AND t3.oper_date >= @beginDate AND t3.oper_date <= @endDate ";
                parameters.Add(new FakeMsSqlParameter("@beginDate", conditions["beginDate"].ToObject<DateTime>()) { SqlDbType = SqlDbType.DateTime });
                parameters.Add(new FakeMsSqlParameter("@endDate", conditions["endDate"].ToObject<DateTime>()) { SqlDbType = SqlDbType.DateTime });
            }
            if (conditions.ContainsKey("card_id"))
            {
                // card_id is matched as a prefix of t3.vip_no. A blank value adds nothing.
                var tempCardNo = conditions["card_id"].ToObject<string>();
                if (!string.IsNullOrWhiteSpace(tempCardNo))
                {
                    filters += " AND t3.vip_no LIKE @card_id ";
                    parameters.Add(new FakeMsSqlParameter("@card_id", tempCardNo + "%") { SqlDbType = SqlDbType.VarChar });
                }
            }
            if (conditions.ContainsKey("item_clsno"))
            {
                // A category prefix such as "01" matches every category code that starts with it.
                var tempItemCategoryNo = conditions["item_clsno"].ToObject<string>();
                if (!string.IsNullOrWhiteSpace(tempItemCategoryNo))
                {
                    filters += " AND t4.item_clsno LIKE @item_clsno ";
                    parameters.Add(new FakeMsSqlParameter("@item_clsno", tempItemCategoryNo + "%") { SqlDbType = SqlDbType.VarChar });
                }
            }
            
            return string.Format(sb.ToString(), filters);
        }

        protected override string GetSumSqlString(Dictionary<string, JToken> conditions)
        {
            // Returns an empty string, so this report has no totals expression.
            return string.Empty;
        }
    }
}
