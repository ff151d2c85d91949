/*
 * Builds the SQL for a POS sales-line report and loads one sale's details with its payments.
 * GetSqlString assembles a parameterized SELECT over sale lines joined to their flow header, item,
 * item class and plan-rule tables. It appends one AND clause for each non-blank filter in the
 * conditions dictionary and collects a matching parameter for each. GetSumSqlString and
 * DefaultSortField supply the aggregate columns and the default ordering over that same select
 * list, for the base request service to combine with the query. GetPosDetails runs a batch that
 * returns two result sets for one flow number, and CreatePosPreviewDTO turns that DataSet into a
 * header, item lines, running totals and payment lines. Return rows are sign-flipped in SQL so
 * that summed quantities and amounts net out.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using CSock.Dependency;
using Newtonsoft.Json.Linq;
using EVMETOR.Core.Data.Flying;
using EVMETOR.SH.Trans.Contracts.DTO.Rtm;
using EVMETOR.SH.Trans.Contracts.Socket.Rtm;
using JALVINO.SH.Service.Utils;

namespace JALVINO.SH.Service.Socket.Rtm
{
    /// <summary>
    /// 销售查询统计服务
    /// </summary>
    [SockService]
    public class SaleflowRptService : BaseRequestService<EVMETOR.SH.Trans.Contracts.DTO.Rtm.RptPosSaleQueryDTO>, ISaleflowRptService
    {
        /// <summary>
        /// Returns the report SQL and fills parameters. The date range is always part of the WHERE
        /// clause, so both date parameters are added on every path. Every other filter is added
        /// only when its value is non-blank. When queryType is "1" a filter is an equality test,
        /// and any other value makes it a prefix LIKE. The clauses are appended in a fixed order,
        /// each ending in a space, so the text joins cleanly onto the base WHERE.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, out List<FakeParameter> parameters)
        {

            parameters = new List<FakeParameter>();
            // sell_way B negates quantity, sale_money and pref_amt, and C zeroes sale_price and
            // sale_money. source_amt is source_price times the signed quantity, with NULLs taken
            // as 0. pref is pref_amt divided by source_amt and stays NULL when source_amt is 0,
            // because the CASE has no ELSE. Example: source_price 10, quantity 3 and pref_amt 6
            // give source_amt 30 and pref 0.2 under A, and source_amt -30 and pref -0.2 under B.
            // Cashier and salesman names fall back to default labels. spec_name comes from the
            // rule whose '^' plus rule_no matches spec_flag regardless of case, so "^abc" matches
            // rule "ABC"; otherwise it shows the raw flag.
            StringBuilder sb = new StringBuilder(@"SELECT DISTINCT t_rm_possale.flow_id, t_rm_posflow.flow_no , t_rm_posflow.flowno_rand, t_rm_posflow.branch_no
, branch_name = (SELECT branch_name FROM  dbo.t_bd_branch_info WHERE branch_no = t_rm_posflow.branch_no) 
,t_rm_possale.item_no,t_bd_item_info.other1,t_bd_item_info.item_supcust
, t_rm_possale.source_price
,source_amt = ISNULL(t_rm_possale.source_price,0)  * ISNULL((CASE t_rm_possale.sell_way
	when 'B' then -t_rm_possale.sale_qnty else t_rm_possale.sale_qnty end),0) 
, CASE t_rm_possale.sell_way
	WHEN 'C' THEN 0
	ELSE t_rm_possale.sale_price
END AS sale_price, 
sale_qnty=(CASE t_rm_possale.sell_way
		when 'B' then -t_rm_possale.sale_qnty else t_rm_possale.sale_qnty end), 
sale_money=(CASE t_rm_possale.sell_way
	WHEN 'C' THEN 0 when 'B' then -t_rm_possale.sale_money else t_rm_possale.sale_money end), 
    CASE t_rm_possale.sell_way
	WHEN 'B' THEN -1
	ELSE 1
END * t_rm_possale.pref_amt AS pref_amt ,
pref = CASE WHEN 
	ISNULL(t_rm_possale.source_price,0)  * ISNULL((CASE t_rm_possale.sell_way
	when 'B' then -t_rm_possale.sale_qnty else t_rm_possale.sale_qnty end),0) <> 0 THEN (t_rm_possale.pref_amt / (ISNULL(t_rm_possale.source_price,0)  * ISNULL((CASE t_rm_possale.sell_way
	when 'B' then -t_rm_possale.sale_qnty else t_rm_possale.sale_qnty end),0)) ) END 
, t_rm_possale.sell_way, t_rm_posflow.oper_id, oper_name= isnull((SELECT cashier_name FROM dbo.t_rm_cashier WHERE cashier_id = t_rm_posflow.oper_id) ,'缺省收银员')
,t_rm_possale.sale_man, sale_name= isnull((SELECT sale_name FROM  dbo.t_rm_saleman WHERE sale_id = t_rm_possale.sale_man) ,'缺省营业员')
, t_rm_possale.counter_no
, counter_name = (
	SELECT counter_name
	FROM t_rm_counter
	WHERE counter_id = t_rm_possale.counter_no
), t_rm_posflow.oper_date, t_rm_possale.spec_flag
, t_bd_item_info.item_subno, t_bd_item_info.item_clsno, t_bd_item_cls.item_clsname, t_bd_item_info.item_name, t_bd_item_info.item_size
, t_bd_item_info.item_brand, brand_name = (
	SELECT code_name
	FROM t_bd_base_code
	WHERE code_id = t_bd_item_info.item_brand
		AND type_no = 'PP'
), t_rm_posflow.vip_no
,spec_name = isnull(r.rule_describe,t_rm_possale.spec_flag),  CASE 
	WHEN t_rm_posflow.uptime IS NOT NULL THEN '断网'
	ELSE '联网'
END AS posid, t_rm_posflow.uptime
FROM t_rm_possale WITH(NOLOCK) LEFT	 JOIN dbo.t_rm_posflow WITH(NOLOCK) ON dbo.t_rm_possale.pos_no = dbo.t_rm_posflow.pos_no 
LEFT JOIN t_rm_pospay WITH(NOLOCK) ON (t_rm_possale.pos_no = t_rm_pospay.pos_no) AND (t_rm_pospay.flow_id = 1)
LEFT JOIN t_bd_item_info WITH(NOLOCK) ON (t_rm_possale.item_no = t_bd_item_info.item_no)
LEFT JOIN t_bd_item_cls ON t_bd_item_info.item_clsno = t_bd_item_cls.item_clsno
LEFT JOIN t_pub_plan_rule r ON '^'+lower(r.rule_no)=lower(t_rm_possale.spec_flag)  
WHERE   t_rm_posflow.oper_date BETWEEN convert(datetime, @beginDate) AND convert(datetime, @endDate) ");

            // Both bounds must be present to be used, so a single bound is ignored and the default
            // range applies. The values travel as varchar(20) strings and are converted by
            // convert(datetime, ...) inside SQL, so they must be in a form SQL Server can parse.
            if (conditions.ContainsKey("beginDate") && conditions.ContainsKey("endDate"))
            {
                parameters.Add(new FakeMsSqlParameter("@beginDate", conditions["beginDate"].ToString()) { Size = 20, SqlDbType = System.Data.SqlDbType.VarChar });

                parameters.Add(new FakeMsSqlParameter("@endDate", conditions["endDate"].ToString()) { Size = 20, SqlDbType = System.Data.SqlDbType.VarChar });
            }
            else
            {
                // These defaults span the whole SQL Server datetime range, so the BETWEEN always
                // has values to bind and filters nothing out.
                parameters.Add(new FakeMsSqlParameter("@beginDate", "17530101 00:00:00") { Size = 20, SqlDbType = System.Data.SqlDbType.VarChar });

                parameters.Add(new FakeMsSqlParameter("@endDate", "99991231 23:59:59") { Size = 20, SqlDbType = System.Data.SqlDbType.VarChar });
            }

            // data_from is read without a key check, so the dictionary must contain it. "D" keeps
            // only rows whose uptime is set, matching the 断网 label in the posid column, and "L"
            // keeps only rows where it is NULL. Any other value keeps both.
            if (conditions["data_from"].ToObject<string>() == "D")
            {   //断网
                sb.Append("AND t_rm_posflow.uptime IS NOT NULL ");
            }
            if (conditions["data_from"].ToObject<string>() == "L")
            {   //联网
                sb.Append("AND t_rm_posflow.uptime IS  NULL ");
            }
            // The default is "0", and only the exact string "1" switches the filters below to
            // equality tests.
            string queryType = "0";
            if (conditions.ContainsKey("queryType") && conditions["queryType"] != null)
            {
                queryType = conditions["queryType"].ToObject<string>(); //0-模糊查询 1-精确查询
            }

            // paramVal is reused for each filter in turn. An absent key, an empty value or a
            // whitespace value skips that filter entirely.
            string paramVal = conditions.ContainsKey("oper_id") ? conditions["oper_id"].ToObject<string>() : string.Empty;
            if (!string.IsNullOrWhiteSpace(paramVal)) //收银员
            {
                // In exact mode the value is bound as typed, varchar(10), with no wildcard.
                if (queryType == "1")//精确查询
                {
                    sb.Append("AND t_rm_posflow.oper_id = @oper_id ");

                    parameters.Add(new FakeMsSqlParameter("@oper_id", paramVal)
                    {
                        SqlDbType = System.Data.SqlDbType.VarChar,
                        Size = 10
                    });

                }
                else
                {
                    // Fuzzy mode is a prefix match: "10" becomes "10%", which matches "1001" but
                    // not "2010".
                    sb.Append("AND t_rm_posflow.oper_id LIKE @oper_id ");

                    parameters.Add(new FakeMsSqlParameter("@oper_id", paramVal + "%")
                    {
                        SqlDbType = System.Data.SqlDbType.VarChar,
                        Size = 10
                    });
                }


            }

            // The counter filter applies to the sale line (t_rm_possale), not the flow header.
            paramVal = conditions.ContainsKey("counter_no") ? conditions["counter_no"].ToObject<string>() : string.Empty;
            if (!string.IsNullOrWhiteSpace(paramVal)) //柜组
            {
                if (queryType == "1")
                {
                    sb.Append("AND t_rm_possale.counter_no = @counter_no ");

                    parameters.Add(new FakeMsSqlParameter("@counter_no", paramVal)
                    {
                        SqlDbType = System.Data.SqlDbType.VarChar,
                        Size = 10
                    });
                }
                else
                {
                    sb.Append("AND t_rm_possale.counter_no LIKE @counter_no ");

                    parameters.Add(new FakeMsSqlParameter("@counter_no", paramVal + "%")
                    {
                        SqlDbType = System.Data.SqlDbType.VarChar,
                        Size = 10
                    });
                }
            }

            paramVal = conditions.ContainsKey("sale_man") ? conditions["sale_man"].ToObject<string>() : string.Empty;
            if (!string.IsNullOrWhiteSpace(paramVal)) //营业员
            {
                if (queryType == "1")//精确查询
                {
                    sb.Append("AND t_rm_possale.sale_man = @sale_man ");

                    parameters.Add(new FakeMsSqlParameter("@sale_man", paramVal)
                    {
                        SqlDbType = System.Data.SqlDbType.VarChar,
                        Size = 10
                    });
                }
                else
                {
                    sb.Append("AND t_rm_possale.sale_man LIKE @sale_man ");

                    parameters.Add(new FakeMsSqlParameter("@sale_man", paramVal + "%")
                    {
                        SqlDbType = System.Data.SqlDbType.VarChar,
                        Size = 10
                    });
                }
            }

            paramVal = conditions.ContainsKey("item_no") ? conditions["item_no"].ToObject<string>() : string.Empty;
            if (!string.IsNullOrWhiteSpace(paramVal)) //商品编号
            {
                if (queryType == "1")
                {
                    // The item_no parameter also carries an explicit SqlParameter with the same
                    // name, value and varchar(20) typing, which the other filters do not set.
                    sb.Append("AND (t_rm_possale.item_no = @item_no) ");

                    parameters.Add(new FakeMsSqlParameter("@item_no", paramVal)
                    {
                        ExplicitParameter = new System.Data.SqlClient.SqlParameter("@item_no", paramVal)
                        {
                            SqlDbType = System.Data.SqlDbType.VarChar,
                            Size = 20
                        }
                    });
                }
                else
                {
                    sb.Append("AND (t_rm_possale.item_no LIKE @item_no) ");

                    parameters.Add(new FakeMsSqlParameter("@item_no", paramVal + "%")
                    {
                        ExplicitParameter = new System.Data.SqlClient.SqlParameter("@item_no", paramVal + "%")
                        {
                            SqlDbType = System.Data.SqlDbType.VarChar,
                            Size = 20
                        }
                    });
                }
            }


            // The supplier filter uses main_supcust on the item record. The select list shows
            // item_supcust instead.
            paramVal = conditions.ContainsKey("main_supcust") ? conditions["main_supcust"].ToObject<string>() : string.Empty;
            if (!string.IsNullOrWhiteSpace(paramVal)) //供应商
            {
                if (queryType == "1")
                {

                    sb.Append("AND t_bd_item_info.main_supcust = @main_supcust ");

                    parameters.Add(new FakeMsSqlParameter("@main_supcust", paramVal)
                    {
                        SqlDbType = System.Data.SqlDbType.VarChar,
                        Size = 10
                    });
                }
                else
                {
                    sb.Append("AND t_bd_item_info.main_supcust LIKE @main_supcust ");

                    parameters.Add(new FakeMsSqlParameter("@main_supcust", paramVal + "%")
                    {
                        SqlDbType = System.Data.SqlDbType.VarChar,
                        Size = 10
                    });
                }
            }

            paramVal = conditions.ContainsKey("item_brand") ? conditions["item_brand"].ToObject<string>() : string.Empty;
            if (!string.IsNullOrWhiteSpace(paramVal)) //品牌
            {
                if (queryType == "1")
                {
                    sb.Append("AND t_bd_item_info.item_brand = @item_brand ");

                    parameters.Add(new FakeMsSqlParameter("@item_brand", paramVal)
                    {
                        SqlDbType = System.Data.SqlDbType.VarChar,
                        Size = 20
                    });
                }
                else
                {
                    sb.Append("AND t_bd_item_info.item_brand LIKE @item_brand ");

                    parameters.Add(new FakeMsSqlParameter("@item_brand", paramVal + "%")
                    {
                        SqlDbType = System.Data.SqlDbType.VarChar,
                        Size = 20
                    });
                }
            }


            paramVal = conditions.ContainsKey("posid") ? conditions["posid"].ToObject<string>() : string.Empty;
            if (!string.IsNullOrWhiteSpace(paramVal)) //POS机
            {
                if (queryType == "1")
                {
                    // This compares the first four characters of flow_no. It does not use the
                    // posid column of the select list, which holds the offline/online label.
                    // Example: the exact value "0012" matches flow_no "0012000345".
                    sb.Append("AND LEFT(t_rm_posflow.flow_no, 4) = @posid ");

                    parameters.Add(new FakeMsSqlParameter("@posid", paramVal)
                    {
                        SqlDbType = System.Data.SqlDbType.VarChar,
                        Size = 10
                    });
                }
                else
                {
                    sb.Append("AND LEFT(t_rm_posflow.flow_no, 4) LIKE @posid ");

                    parameters.Add(new FakeMsSqlParameter("@posid", paramVal + "%")
                    {
                        SqlDbType = System.Data.SqlDbType.VarChar,
                        Size = 10
                    });
                }
            }

            paramVal = conditions.ContainsKey("card_no") ? conditions["card_no"].ToObject<string>() : string.Empty;
            if (!string.IsNullOrWhiteSpace(paramVal)) //会员卡
            {
                if (queryType == "1")
                {
                    // card_no has no table prefix, so SQL Server resolves it by name among the
                    // joined tables.
                    sb.Append("AND card_no = @card_no ");

                    parameters.Add(new FakeMsSqlParameter("@card_no", paramVal)
                    {
                        SqlDbType = System.Data.SqlDbType.VarChar,
                        Size = 32
                    });
                }
                else
                {
                    sb.Append("AND card_no LIKE @card_no ");

                    parameters.Add(new FakeMsSqlParameter("@card_no", paramVal + "%")
                    {
                        SqlDbType = System.Data.SqlDbType.VarChar,
                        Size = 32
                    });
                }

            }

            paramVal = conditions.ContainsKey("sell_way") ? conditions["sell_way"].ToObject<string>() : string.Empty;
            if (!string.IsNullOrWhiteSpace(paramVal)) //销售类型
            {

                if (queryType == "1")
                {
                    sb.Append("AND t_rm_possale.sell_way = @sell_way ");

                    parameters.Add(new FakeMsSqlParameter("@sell_way", paramVal)
                    {
                        SqlDbType = System.Data.SqlDbType.VarChar,
                        Size = 10
                    });
                }
                else
                {
                    sb.Append("AND t_rm_possale.sell_way LIKE @sell_way ");

                    parameters.Add(new FakeMsSqlParameter("@sell_way", paramVal + "%")
                    {
                        SqlDbType = System.Data.SqlDbType.VarChar,
                        Size = 10
                    });
                }
            }

            paramVal = conditions.ContainsKey("vip_no") ? conditions["vip_no"].ToObject<string>() : string.Empty;
            if (!string.IsNullOrWhiteSpace(paramVal)) //会员卡号
            {

                if (queryType == "1")
                {
                    // vip_no is likewise unqualified. It is the same column as t_rm_posflow.vip_no
                    // in the select list.
                    sb.Append("AND vip_no = @vip_no ");

                    parameters.Add(new FakeMsSqlParameter("@vip_no", paramVal)
                    {
                        SqlDbType = System.Data.SqlDbType.VarChar,
                        Size = 20
                    });
                }
                else
                {
                    sb.Append("AND vip_no LIKE @vip_no ");

                    parameters.Add(new FakeMsSqlParameter("@vip_no", paramVal + "%")
                    {
                        SqlDbType = System.Data.SqlDbType.VarChar,
                        Size = 20
                    });
                }
            }

            paramVal = conditions.ContainsKey("flow_no") ? conditions["flow_no"].ToObject<string>() : string.Empty;
            if (!string.IsNullOrWhiteSpace(paramVal)) //单号
            {

                if (queryType == "1")
                {
                    sb.Append("AND t_rm_posflow.flow_no = @flow_no ");

                    parameters.Add(new FakeMsSqlParameter("@flow_no", paramVal)
                    {
                        SqlDbType = System.Data.SqlDbType.VarChar,
                        Size = 20
                    });
                }
                else
                {
                    sb.Append("AND t_rm_posflow.flow_no LIKE @flow_no ");

                    parameters.Add(new FakeMsSqlParameter("@flow_no", paramVal + "%")
                    {
                        SqlDbType = System.Data.SqlDbType.VarChar,
                        Size = 20
                    });
                }
            }

            paramVal = conditions.ContainsKey("flowno_rand") ? conditions["flowno_rand"].ToObject<string>() : string.Empty;
            if (!string.IsNullOrWhiteSpace(paramVal)) //单号
            {

                if (queryType == "1")
                {
                    // ISNULL makes rows with a NULL flowno_rand compare as an empty string.
                    // Because blank filter values are skipped, those rows never match here.
                    sb.Append("AND ISNULL(t_rm_posflow.flowno_rand, '') = @flowno_rand ");

                    parameters.Add(new FakeMsSqlParameter("@flowno_rand", paramVal)
                    {
                        SqlDbType = System.Data.SqlDbType.VarChar,
                        Size = 20
                    });
                }
                else
                {
                    sb.Append("AND ISNULL(t_rm_posflow.flowno_rand, '')  LIKE @flowno_rand ");

                    parameters.Add(new FakeMsSqlParameter("@flowno_rand", paramVal + "%")
                    {
                        SqlDbType = System.Data.SqlDbType.VarChar,
                        Size = 20
                    });
                }
            }

            paramVal = conditions.ContainsKey("item_clsno") ? conditions["item_clsno"].ToObject<string>() : string.Empty;
            if (!string.IsNullOrWhiteSpace(paramVal)) //类别代码
            {
                if (queryType == "1")
                {
                    // The class code is compared as a whole string in exact mode. In fuzzy mode a
                    // parent code such as "01" also matches "0101" and "0102".
                    sb.Append("AND t_bd_item_info.item_clsno = @item_clsno ");

                    parameters.Add(new FakeMsSqlParameter("@item_clsno", paramVal)
                    {
                        SqlDbType = System.Data.SqlDbType.VarChar,
                        Size = 20
                    });
                }
                else
                {
                    sb.Append("AND t_bd_item_info.item_clsno LIKE @item_clsno ");

                    parameters.Add(new FakeMsSqlParameter("@item_clsno", paramVal + "%")
                    {
                        SqlDbType = System.Data.SqlDbType.VarChar,
                        Size = 20
                    });
                }
            }


            paramVal = conditions.ContainsKey("item_subno") ? conditions["item_subno"].ToObject<string>() : string.Empty;
            if (!string.IsNullOrWhiteSpace(paramVal)) //款号
            {
                if (queryType == "1")
                {
                    sb.Append("AND t_bd_item_info.item_subno = @item_subno ");

                    parameters.Add(new FakeMsSqlParameter("@item_subno", paramVal)
                    {
                        SqlDbType = System.Data.SqlDbType.VarChar,
                        Size = 20
                    });
                }
                else
                {
                    sb.Append("AND t_bd_item_info.item_subno LIKE @item_subno ");

                    parameters.Add(new FakeMsSqlParameter("@item_subno", paramVal + "%")
                    {
                        SqlDbType = System.Data.SqlDbType.VarChar,
                        Size = 20
                    });
                }
            }

            paramVal = conditions.ContainsKey("branch_no") ? conditions["branch_no"].ToObject<string>() : string.Empty;
            if (!string.IsNullOrWhiteSpace(paramVal)) //门店
            {
                // For a comma-separated list, each entry gets its own numbered parameter and has
                // spaces and single quotes trimmed off. The exact/fuzzy mode does not apply to
                // lists. Example: "01, '02'" binds @branch_no0='01' and @branch_no1='02' and
                // appends "AND t_rm_posflow.branch_no in (@branch_no0,@branch_no1,'')".
                string[] arrBranchs = paramVal.Split(',');
                if (arrBranchs.Length > 1)
                {
                    string bm = "";
                    int branchIndex = 0;
                    foreach (string s in arrBranchs)
                    {
                        string branchParam = "@branch_no" + branchIndex++;
                        bm += string.Format("{0},", branchParam);
                        parameters.Add(new FakeMsSqlParameter(branchParam, s.Trim().Trim('\''))
                        {
                            SqlDbType = System.Data.SqlDbType.VarChar,
                            Size = 10
                        });
                    }
                    // The closing '' gives the trailing comma left by the loop a final item, so
                    // the IN list stays valid SQL.
                    bm += "''";
                    // This clause ends without a space. That still works because the only text
                    // that can follow it starts with a space.
                    sb.Append(string.Format("AND t_rm_posflow.branch_no in ({0})", bm));
                }
                else
                {                
                    // A single value with no comma follows the usual exact or prefix rule.
                    if (queryType == "1")
                    {
                        sb.Append("AND t_rm_posflow.branch_no = @branch_no  ");
    
                        parameters.Add(new FakeMsSqlParameter("@branch_no", paramVal)
                        {
                            SqlDbType = System.Data.SqlDbType.VarChar,
                            Size = 10
                        });
                    }
                    else
                    {
                        sb.Append("AND t_rm_posflow.branch_no LIKE @branch_no  ");
    
                        parameters.Add(new FakeMsSqlParameter("@branch_no", paramVal + "%")
                        {
                            SqlDbType = System.Data.SqlDbType.VarChar,
                            Size = 10
                        });
                    }
                }

            }

            string having = string.Empty;
            // grant_branch_no is inserted as literal SQL text rather than as a parameter, so it
            // must already be a comma-separated list of quoted values. It limits rows to branches
            // whose first four characters appear in that list. It is appended after every other
            // clause.
            if (conditions.ContainsKey("grant_branch_no") && !string.IsNullOrEmpty(conditions["grant_branch_no"].ToObject<string>()))
            {
                having = string.Format(" AND SUBSTRING(t_rm_posflow.branch_no,1,4) in  ({0}) ", conditions["grant_branch_no"].ToObject<string>());
            }

            // The result ends inside the WHERE clause with no ORDER BY, so the caller can add
            // sorting and paging.
            return sb.ToString() + having;
        }


        protected override string GetSumSqlString(Dictionary<string, JToken> conditions)
        {
            // These names must match aliases in GetSqlString's select list, so the sums are over
            // the sign-adjusted values, for example with returns already negative. ISNULL makes
            // every total 0 when no rows match. string.Format has no arguments here and returns
            // the literal unchanged.
            return string.Format(@"ISNULL(SUM(sale_qnty),0) sale_qnty,ISNULL(SUM(sale_money),0) sale_money,ISNULL(SUM(pref_amt),0) pref_amt ,ISNULL(SUM(source_amt),0)  source_amt");
        }

        protected override string DefaultSortField
        {
            // Both fields are output columns of GetSqlString, so the sort keeps lines of one flow
            // together in order of flow number.
            get { return "flow_no,oper_date"; }
        }


        public EVMETOR.SH.Trans.Contracts.DTO.Rtm.PosPreviewDTO GetPosDetails(string flow_no)
        {
            // The first result set is a UNION ALL of t_rm_saleflow rows tagged 'item' and
            // t_rm_order_saleflow rows tagged 'order', ordered by flow_id across both. sell_way B
            // and D negate price, quantity and money, A and C keep them, and any other code yields
            // NULL. The second result set lists payments. D appends '[找零]' to the payment name and
            // B negates sale_amount. It also reads LEV rows stored under the flow number plus 'A',
            // so "X" also picks up "XA".
            const string SQL = @"SELECT  a.flow_no,
                        a.branch_no ,
                        br.branch_name AS branch_name ,
                        a.oper_date ,        
                        a.flow_id ,
                        b.item_name ,
                        RTRIM(a.item_no) as item_no,RTRIM(b.item_subno) as item_subno,
                        a.source_price ,
                        a.sell_way ,
                        a.oper_id ,
                        co.cashier_name AS oper_man ,
                        ISNULL(sm.sale_name, '') AS sale_man ,
                        sale_price = ( CASE a.sell_way WHEN 'A' THEN a.sale_price WHEN 'B' THEN -( a.sale_price ) WHEN 'C' THEN a.sale_price WHEN 'D' THEN -( a.sale_price ) END),
                        sale_qty = ( CASE a.sell_way WHEN 'A' THEN a.sale_qnty WHEN 'B' THEN -( a.sale_qnty ) WHEN 'C' THEN a.sale_qnty WHEN 'D' THEN -( a.sale_qnty ) END ),
                        sale_money = ( CASE a.sell_way WHEN 'A' THEN a.sale_money WHEN 'B' THEN -( a.sale_money ) WHEN 'C' THEN a.sale_money WHEN 'D' THEN -( a.sale_money ) END ),
		                'item' as resFlag 
                FROM    t_rm_saleflow a
                        LEFT JOIN t_bd_item_info b ON a.item_no = b.item_no
                        LEFT JOIN t_rm_saleman sm ON a.sale_man=sm.sale_id
                        LEFT JOIN t_rm_cashier co ON a.oper_id=co.cashier_id
                        LEFT JOIN t_bd_branch_info br ON a.branch_no = br.branch_no
                WHERE   flow_no = @flow_no 

                UNION ALL

                SELECT  a.flow_no,
                        a.branch_no ,
                        br.branch_name AS branch_name ,
                        a.oper_date ,       
                        a.flow_id ,
                        b.item_name ,
                        RTRIM(a.item_no) as item_no,RTRIM(b.item_subno) as item_subno,
                        a.source_price ,
                        a.sell_way ,
                        a.oper_id ,
                        co.cashier_name AS oper_man ,
                        ISNULL(sm.sale_name, '') AS sale_man ,
                        sale_price = ( CASE a.sell_way WHEN 'A' THEN a.sale_price WHEN 'B' THEN -( a.sale_price ) WHEN 'C' THEN a.sale_price WHEN 'D' THEN -( a.sale_price ) END),
                        sale_qty = ( CASE a.sell_way WHEN 'A' THEN a.sale_qnty WHEN 'B' THEN -( a.sale_qnty ) WHEN 'C' THEN a.sale_qnty WHEN 'D' THEN -( a.sale_qnty ) END ),
                        sale_money = ( CASE a.sell_way WHEN 'A' THEN a.sale_money WHEN 'B' THEN -( a.sale_money ) WHEN 'C' THEN a.sale_money WHEN 'D' THEN -( a.sale_money ) END ),
		                'order' as resFlag 
                FROM    t_rm_order_saleflow a
                        LEFT JOIN t_bd_item_info b ON a.item_no = b.item_no
                        LEFT JOIN t_rm_saleman sm ON a.sale_man=sm.sale_id
                        LEFT JOIN t_rm_cashier co ON a.oper_id=co.cashier_id
                        LEFT JOIN t_bd_branch_info br ON a.branch_no = br.branch_no
                WHERE   flow_no = @flow_no 
                ORDER BY flow_id

                SELECT  flow_id ,
                        card_no as pay_card ,
                        ( CASE t_rm_payflow.sell_way
                            WHEN 'D' THEN ( SELECT pay_name FROM t_bd_payment_info WHERE pay_way = t_rm_payflow.pay_way AND pay_flag = '0') + '[找零]' 
                            ELSE ( SELECT   pay_name FROM t_bd_payment_info WHERE ( pay_way = t_rm_payflow.pay_way AND pay_flag = '0') OR ( pay_way = t_rm_payflow.pay_way AND pay_flag = '1' AND pay_way = 'LEV')
                                 )
                          END ) AS pay_name ,
                        ( CASE t_rm_payflow.sell_way WHEN 'B' THEN -t_rm_payflow.sale_amount
                            ELSE t_rm_payflow.sale_amount
                          END ) AS sale_amount ,
                        sell_way ,
                        pay_way ,
                        pay_amount
                FROM    t_rm_payflow
                WHERE   flow_no = @flow_no OR ( flow_no = @flow_no + 'A' AND pay_way = 'LEV') ";


            // The shared helper's timeout is saved, raised to 360 seconds for this batch, and then
            // restored. This way later queries on the same helper keep their earlier value.
            int val = this._dbHelper.CommandTimeout;
            _dbHelper.CommandTimeout = 360;
            // The batch yields two tables, and CreatePosPreviewDTO reads them by position.
            DataSet ds = _dbHelper.ExecuteQueryAsDataSet(SQL, CommandType.Text, new System.Data.SqlClient.SqlParameter("@flow_no", flow_no));
            _dbHelper.CommandTimeout = val;

            return CreatePosPreviewDTO(ds);
        }

        /// <summary>
        /// Expects table 0 to hold item lines and table 1 to hold payments, in the order the
        /// GetPosDetails batch returns them. With no item rows the header and totals stay at their
        /// defaults.
        /// </summary>
        private PosPreviewDTO CreatePosPreviewDTO(DataSet ds)
        {
            PosPreviewDTO appDTO = new PosPreviewDTO();
            DataTable mt = ds.Tables[0];
            DataTable dt = ds.Tables[1];

            List<string> lst = new List<string>();

            if (mt != null && mt.Rows.Count > 0)
            {
                // Header fields come from the first row only. After ORDER BY flow_id that row can
                // come from either source, so a sale mixing item and order rows reports just one
                // resFlag.
                DataRow dr = mt.Rows[0];
                appDTO.flow_no = SIConverter.TryStr(dr["flow_no"]);
                appDTO.branch_no = SIConverter.TryStr(dr["branch_no"]);
                appDTO.branch_name = SIConverter.TryStr(dr["branch_name"]);
                appDTO.oper_man = SIConverter.TryStr(dr["oper_man"]);
                appDTO.sale_date = SIConverter.TryDateTime(dr["oper_date"]);
                appDTO.resFlag = SIConverter.TryStr(dr["resFlag"]);

                foreach (DataRow r in mt.Rows)
                {
                    PosSaleItemDTO lyi = new PosSaleItemDTO();
                    lyi.flow_id = SIConverter.TryInt(r["flow_id"]);
                    lyi.item_no = SIConverter.TryStr(r["item_no"]);
                    lyi.item_subno = SIConverter.TryStr(r["item_subno"]);
                    lyi.item_name = SIConverter.TryStr(r["item_name"]);
                    lyi.sale_price = SIConverter.TryDec(r["sale_price"]);
                    lyi.sale_qty = SIConverter.TryDec(r["sale_qty"]);
                    lyi.source_price = SIConverter.TryDec(r["source_price"]);
                    lyi.sale_money = SIConverter.TryDec(r["sale_money"]);
                    lyi.sell_way = SIConverter.TryStr(r["sell_way"]);
                    // A blank salesman name is replaced by a default label before names are
                    // collected. Rows with no salesman therefore still count as one named group.
                    lyi.sale_man = SIConverter.TryStr(r["sale_man"]).Trim() != "" ? SIConverter.TryStr(r["sale_man"]).Trim() : "默认营业员";

                    // lst collects distinct salesman names in first-seen order. They are joined
                    // with commas once every row has been read.
                    if (!lst.Contains(lyi.sale_man))
                    {
                        lst.Add(lyi.sale_man);
                    }

                    appDTO.sale_items.Add(lyi);

                    //记数
                    appDTO.pos_qty += lyi.sale_qty;
                    appDTO.pos_amt += lyi.sale_money;
                    // The discount uses absolute prices times the signed quantity, so returns
                    // reduce it. Example: source 10, sale 8 and quantity 2 give 4, while a B row
                    // with sale -8 and quantity -2 gives -4. pos_qty and pos_amt simply sum the
                    // signed values.
                    appDTO.discount_amt += (Math.Abs(lyi.source_price) - Math.Abs(lyi.sale_price)) * lyi.sale_qty;
                }

                appDTO.sale_man = string.Join(",", lst);
            }


            // Payment lines are added even when no item rows were found, so a flow with payments
            // only still returns them.
            if (dt != null)
            {
                foreach (DataRow d in dt.Rows)
                {
                    PosPayItemDTO ypi = new PosPayItemDTO();
                    ypi.flow_id = SIConverter.TryInt(d["flow_id"]);
                    ypi.sell_way = SIConverter.TryStr(d["sell_way"]);
                    ypi.pay_card = SIConverter.TryStr(d["pay_card"]);
                    // pay_money is taken from pay_amount, not the sign-adjusted sale_amount
                    // column. pay_way receives the display name, and pay_way1 keeps the raw
                    // payment code.
                    ypi.pay_money = SIConverter.TryDec(d["pay_amount"]);
                    ypi.pay_way = SIConverter.TryStr(d["pay_name"]);
                    ypi.pay_way1 = SIConverter.TryStr(d["pay_way"]);

                    appDTO.pay_items.Add(ypi);
                }
            }

            // The DTO is returned even when both tables are empty, so callers see empty lists
            // rather than null.
            return appDTO;

        }


    }
}
