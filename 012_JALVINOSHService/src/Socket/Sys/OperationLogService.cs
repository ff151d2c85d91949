/*
 * Serves three paged log queries for point-of-sale terminals: the cash log, exception operations
 * and grant operations. Each public method builds a base SELECT whose terminal list becomes @pos0,
 * @pos1 and onward parameters. It then runs that SELECT twice through BuildQuerySql, first as a
 * COUNT for the grid total and then as the rows. BuildQuerySql adds an optional single-field
 * filter, plus either ROW_NUMBER paging or, for export, the full result. Errors raised inside the
 * query steps are logged and returned as a failed GridResponseDTO.
 */
using CSock.Dependency;
using Newtonsoft.Json.Linq;
using EVMETOR.Core.Data.Flying;
using EVMETOR.SH.Trans.Contracts.DTO.Rtm;
using EVMETOR.SH.Trans.Contracts.DTO.Sys;
using EVMETOR.SH.Trans.Contracts.Socket.Sys;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace JALVINO.SH.Service.Socket.Sys
{
    [SockService]
    public class OperationLogService : SocketServiceBase, IOperationLogService
    {
        public GridResponseDTO QueryPosCashLog(Newtonsoft.Json.Linq.JObject data)
        {
            // posIds is read and split before the try, so a missing posIds raises to the caller
            // instead of becoming a failed response.
            string posIds = data["posIds"].ToObject<string>();
            string posNames = this.BuildPosParameterNames(posIds);

            // The IN list holds only parameter names; the matching values come from
            // CreatePosParameter over the same posIds string, so the names and values line up by
            // index.
            string posCashSql = $@"SELECT t_rm_log.cashier_id, t_rm_log.cashier_name, t_rm_log.oper_date, t_rm_log.shift_no, t_rm_log.cash_no, t_rm_log.flow_no, t_rm_log.record_type, t_rm_log.record_descrip, t_rm_log.other1 , t_rm_log.StackTrace
                    FROM t_rm_log left  join t_rm_cashier  on t_rm_log.cashier_id=t_rm_cashier.cashier_id   WHERE t_rm_log.cash_no IN ({posNames}) and t_rm_log.oper_date BETWEEN @beginDate AND @endDate ";

            try
            {
                // The count query gets its own parameter list because BuildQuerySql appends
                // @value, and for pages @start and @end, to the list it is given; reusing one list
                // for both queries would add @value twice.
                var parameters = this.CreateDateTimeParameter(data);
                parameters.AddRange(this.CreatePosParameter(posIds));
                var summarySql = this.BuildQuerySql(true, posCashSql, data, parameters);

                // FirstOrDefault yields 0 when no row comes back, and the count covers all
                // filtered rows, not just the page.
                var totals = _dbContext.SqlQuery<int>(summarySql, System.Data.CommandType.Text, parameters.ToArray()).FirstOrDefault();

                // 构建实际的SQL
                var newParameters = this.CreateDateTimeParameter(data);
                newParameters.AddRange(this.CreatePosParameter(posIds));
                var sql = this.BuildQuerySql(false, posCashSql, data, newParameters);

                var posCashLogList = _dbContext.SqlQuery<PosCashLogDTO>(sql, System.Data.CommandType.Text, newParameters.ToArray()).ToList();

                var gridResponseDTO = new GridResponseDTO
                {
                    success = true,
                    total = totals
                };

                gridResponseDTO.rows.AddRange(posCashLogList);

                return gridResponseDTO;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);

                return new GridResponseDTO
                {
                    success = false,
                    message = ex.Message,
                };
            }
        }

        public GridResponseDTO QueryPosExceptionLog(Newtonsoft.Json.Linq.JObject data)
        {
            string posIds = data["posIds"].ToObject<string>();
            string posNames = this.BuildPosParameterNames(posIds);

            // Only operator log rows whose oper_type is one of the listed codes are returned, and
            // the terminal is matched against other1 instead of a cash number column.
            string exceptionSql =
                $@"SELECT t_rm_operator_log.cashier_no, t_rm_cashier.cashier_name, t_rm_operator_log.oper_type , t_rm_operator_log.oper_date , t_rm_operator_log.money , t_rm_operator_log.memo 
                    , t_rm_operator_log.shift , t_rm_operator_log.other1 , t_rm_operator_log.sheet_no , t_rm_operator_log.item_no ,t_bd_item_info.item_name, t_rm_operator_log.num1 , t_rm_operator_log.process
                    FROM      t_rm_operator_log 
                    LEFT JOIN t_rm_cashier ON  t_rm_operator_log.cashier_no = t_rm_cashier.cashier_id
                    left join t_bd_item_info  on t_rm_operator_log.item_no = t_bd_item_info.item_no
                    WHERE  ( t_rm_operator_log.oper_type = 'ret' OR t_rm_operator_log.oper_type = 'opd' OR t_rm_operator_log.oper_type = 'del' 
                        OR t_rm_operator_log.oper_type = 'gdj' OR t_rm_operator_log.oper_type = 'can' OR t_rm_operator_log.oper_type = 'flo' OR t_rm_operator_log.oper_type = 'ald' )
                        AND t_rm_operator_log.other1 IN ({posNames}) AND ( t_rm_operator_log.oper_date BETWEEN @beginDate AND @endDate ) ";

            try
            {
                var parameters = this.CreateDateTimeParameter(data);
                parameters.AddRange(this.CreatePosParameter(posIds));
                var summarySql = this.BuildQuerySql(true, exceptionSql, data, parameters);

                var totals = _dbContext.SqlQuery<int>(summarySql, System.Data.CommandType.Text, parameters.ToArray()).FirstOrDefault();

                // 构建实际的SQL
                var newParameters = this.CreateDateTimeParameter(data);
                newParameters.AddRange(this.CreatePosParameter(posIds));
                var sql = this.BuildQuerySql(false, exceptionSql, data, newParameters);

                var posExceptionLogList = _dbContext.SqlQuery<PosExceptionLogDTO>(sql, System.Data.CommandType.Text, newParameters.ToArray()).ToList();

                var gridResponseDTO = new GridResponseDTO
                {
                    success = true,
                    total = totals
                };

                gridResponseDTO.rows.AddRange(posExceptionLogList);

                return gridResponseDTO;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);

                return new GridResponseDTO
                {
                    success = false,
                    message = ex.Message,
                };
            }
        }

        public GridResponseDTO QueryPosGrantLog(Newtonsoft.Json.Linq.JObject data)
        {
            string posIds = data["posIds"].ToObject<string>();
            string posNames = this.BuildPosParameterNames(posIds);

            // t_rm_cashier is joined twice, once on cashier_no for the operator and once as c on
            // item_no for grant_cashier_name; these inner joins drop log rows when either cashier
            // is not found.
            string grantSql = $@" SELECT  t_rm_operator_log.cashier_no , t_rm_cashier.cashier_name, t_rm_operator_log.oper_type ,
                        t_rm_operator_log.oper_date , t_rm_operator_log.[money] , t_rm_operator_log.memo , t_rm_operator_log.[shift] , t_rm_operator_log.other1 ,
                        t_rm_operator_log.sheet_no , t_rm_operator_log.item_no , c.cashier_name AS grant_cashier_name, t_rm_operator_log.num1 , t_rm_operator_log.process
                    FROM      t_rm_operator_log, t_rm_cashier, t_rm_cashier c
                    WHERE   t_rm_cashier.cashier_id = t_rm_operator_log.cashier_no AND t_rm_operator_log.item_no = c.cashier_id AND  ( t_rm_operator_log.oper_type = 'gra' )
                        AND t_rm_operator_log.other1 IN ({posNames}) AND ( (t_rm_operator_log.oper_date BETWEEN @beginDate AND @endDate) )";

            try
            {
                var parameters = this.CreateDateTimeParameter(data);
                parameters.AddRange(this.CreatePosParameter(posIds));
                var summarySql = this.BuildQuerySql(true, grantSql, data, parameters);

                var totals = _dbContext.SqlQuery<int>(summarySql, System.Data.CommandType.Text, parameters.ToArray()).FirstOrDefault();

                // 构建实际的SQL
                var newParameters = this.CreateDateTimeParameter(data);
                newParameters.AddRange(this.CreatePosParameter(posIds));
                var sql = this.BuildQuerySql(false, grantSql, data, newParameters);

                var posGrantLogList = _dbContext.SqlQuery<PosGrantLogDTO>(sql, System.Data.CommandType.Text, newParameters.ToArray()).ToList();

                var gridResponseDTO = new GridResponseDTO
                {
                    success = true,
                    total = totals
                };

                gridResponseDTO.rows.AddRange(posGrantLogList);

                return gridResponseDTO;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);

                return new GridResponseDTO
                {
                    success = false,
                    message = ex.Message,
                };
            }
        }

        private string[] SplitPosIds(string posIds)
        {
            return (posIds ?? string.Empty).Split(new[] { "','" }, StringSplitOptions.None);
        }

        private string BuildPosParameterNames(string posIds)
        {
            // Names follow the split order: three ids give "@pos0,@pos1,@pos2".
            return string.Join(",", this.SplitPosIds(posIds).Select((id, index) => "@pos" + index));
        }

        private List<FakeParameter> CreatePosParameter(string posIds)
        {
            // Values pair with the names from BuildPosParameterNames by index, and all are passed
            // as strings.
            return this.SplitPosIds(posIds).Select((id, index) => new FakeParameter("@pos" + index, id)).ToList();
        }

        private List<FakeParameter> CreateDateTimeParameter(JObject obj)
        {
            var retParameter = new List<FakeParameter>();

            // Begin is cut to midnight and end is extended to 23:59:59 of its day, so a begin and
            // end on the same day cover that whole day; both keys are required.
            retParameter.Add(new FakeParameter("@beginDate", obj["begin"].ToObject<DateTime>().Date));
            retParameter.Add(new FakeParameter("@endDate", obj["end"].ToObject<DateTime>().Date.AddHours(23).AddMinutes(59).AddSeconds(59)));

            return retParameter;
        }

        private string BuildQuerySql(bool summation, string baseSql, JObject obj, List<FakeParameter> parameters)
        {
            // The base query is wrapped as T1 so the optional filter can refer to its output
            // columns by name.
            string unitSql = string.Format("SELECT T1.* FROM ( {0} ) AS T1", baseSql);

            #region parse operator
            // A "query" object adds one condition: the field is bracket-quoted and the value is
            // bound through @value.
            if (obj["query"] != null)
            {
                var queryCondition = obj["query"].ToObject<QueryCondition>();
                // An operator name missing from ParseOperator gives an empty string, and the
                // condition is then dropped.
                var op = this.ParseOperator(queryCondition.@operator);

                if (!string.IsNullOrEmpty(op))
                {
                    unitSql = string.Format("{0} WHERE T1.{1} {2} @value", unitSql, QuoteName(queryCondition.@field), op);

                    // LIKE and NOT LIKE wrap the value in %, so Contains with "ab" binds "%ab%";
                    // other operators bind the value unchanged as a string.
                    parameters.Add(new FakeParameter("@value", string.Format("{0}{1}{0}", (op.EndsWith("LIKE") ? "%" : string.Empty), queryCondition.value)));
                }
            }
            #endregion

            bool export = false;
            // When export is absent or false the result is paged; export true returns every
            // filtered row.
            if (obj["export"] != null)
            {
                export = obj["export"].ToObject<bool>();
            }

            if (!export)
            {
                // The whole request object is read as QueryPaginationModel for sort, order, page
                // and rows.
                var model = ((JToken)obj).ToObject<QueryPaginationModel>();

                // The sort column is quoted, and order "desc" in any case gives DESC while any
                // other value gives ASC; RowId numbers the filtered rows in that order.
                unitSql = $"SET ARITHABORT ON; WITH data AS( SELECT ROW_NUMBER() OVER(ORDER BY T2.{QuoteName(model.sort)} {(model.order.ToUpper() == "DESC" ? "DESC" : "ASC")}) AS RowId, T2.* FROM ( {unitSql} ) AS T2) ";

                // The count variant ignores RowId and counts the whole CTE, so the total does not
                // depend on the page.
                unitSql = string.Format("{0} {1} {2}", unitSql, summation ? " SELECT COUNT(0) FROM data" : " SELECT * FROM data WHERE data.RowId BETWEEN @start AND @end", " SET ARITHABORT OFF; ");

                if (!summation)
                {
                    // Example: page 3 with 20 rows gives start 41 and end 60, both included by
                    // BETWEEN.
                    var start = (model.page - 1) * model.rows + 1;
                    var sEnd = start + model.rows - 1;

                    // pagination props
                    parameters.Add(new FakeParameter("@start", start));
                    parameters.Add(new FakeParameter("@end", sEnd));
                }
            }
            else
            {
                // Export skips ROW_NUMBER, so no sort field is read and rows come back in whatever
                // order the database returns.
                unitSql = $"SET ARITHABORT ON; WITH data AS({unitSql}) ";
                unitSql = string.Format("{0} {1} {2}", unitSql, summation ? " SELECT COUNT(0) FROM data" : " SELECT * FROM data ", " SET ARITHABORT OFF; ");
            }

            return unitSql;
        }

        private string ParseOperator(string op)
        {
            // Maps the client operator names to SQL operators; matching is exact and
            // case-sensitive.
            switch (op)
            {
                case "Equal":
                    return "=";
                case "LessThan":
                    return "<";
                case "GreaterThan":
                    return ">";
                case "LessThanOrEqual":
                    return "<=";
                case "GreaterThanOrEqual":
                    return ">=";
                case "NotEqual":
                    return "<>";
                case "NotContains":
                    return "NOT LIKE";
                case "Contains":
                    return "LIKE";
                default:
                    return "";
            }
        }

        #region 类型映射
        /// <summary>
        /// Shape of the "query" object in the request: the column to filter, the operator name and
        /// the value as text.
        /// </summary>
        public class QueryCondition
        {
            public string field { get; set; }

            public string @operator { get; set; }

            public string value { get; set; }
        }
        #endregion
    }
}
