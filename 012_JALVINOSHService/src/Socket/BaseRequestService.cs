/*
 * Runs a paged grid query for report services. A subclass supplies the base SELECT through
 * GetSqlString and optional aggregate columns through GetSumSqlString, and this class wraps both
 * in CTEs. Query first calls QueryReportSummary, which counts the filtered rows and computes the
 * aggregates as footer rows. It then builds a ROW_NUMBER page over the same base SQL, maps the
 * rows to TReportDTO and lets subclasses adjust them through BackBeforeHanddler and
 * CustomResponse. GetSqlString is called once for each of the two queries, and each call returns
 * its own parameter list.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.Core;
using EVMETOR.Core.Data;
using EVMETOR.Core.Data.Flying;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.SH.Trans.Contracts.DTO;
using EVMETOR.SH.Trans.Contracts.DTO.Rtm;
using System.Data.Common;
namespace JALVINO.SH.Service.Socket
{
    public abstract class BaseRequestService<TReportDTO> : SocketServiceBase
        where TReportDTO : BaseReportDTO
    {
        /// <summary>
        /// Column expression used for ROW_NUMBER ordering when the request carries no sort;
        /// subclasses override it, for example with "hour".
        /// </summary>
        protected virtual string DefaultSortField
        {
            get { return ""; }
        }

        public virtual GridResponseDTO Query(SocketQueryParameter requestPar)
        {
            var gridResponseDTO = new GridResponseDTO();

            ReportSumDTO sumDTO;
            // A failing summary query ends the request here: the exception text goes back in the
            // response with success false, and the page query never runs.
            try
            {
                sumDTO = QueryReportSummary(requestPar.param);
            }
            catch (Exception ex)
            {
                gridResponseDTO.success = false;
                gridResponseDTO.message = ex.Message;
                return gridResponseDTO;
            }

            // Footer takes the aggregate rows and total takes the filtered row count, so total
            // reflects all matching rows, not just the returned page.
            if (sumDTO != null)
            {
                gridResponseDTO.footer.AddRange(sumDTO.rows);
                gridResponseDTO.total = sumDTO.total;
            }

            var para = new List<FakeParameter>();
            string sql = this.GetSqlString(requestPar.param, out para);

            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", "参数变量【{0}】不能为空值，请确认");
            }

            string _sortfield = this.DefaultSortField;

            string filter = "";

            if (requestPar.param.ContainsKey("filter"))
            {
                filter = requestPar.param["filter"].ToObject<string>();
            }

            // The client sort column is bracket-quoted through QuoteName, and a direction is
            // appended only with a client sort, so the default sort field is used as written
            // without ASC or DESC.
            string order = _sortfield;
            if (!string.IsNullOrEmpty(requestPar.sort))
            {
                order = QuoteName(requestPar.sort);
            }

            // Example: sort "sale_amt" with asc false, beginPosition 21 and endPosition 40 gives
            // ORDER BY [sale_amt] DESC and keeps rn from 21 to 40. A null position drops that
            // bound. The filter is applied inside ret before numbering, so rn counts only filtered
            // rows.
            sql = $@"set ARITHABORT ON;  WITH det AS({sql}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {order} {(!string.IsNullOrEmpty(requestPar.sort) ? (requestPar.asc ? "ASC" : "DESC") : "")}) AS rn, * FROM det WHERE 1=1 {(!string.IsNullOrEmpty(filter) ? $"AND {filter}" : "")} ) 
                   SELECT * FROM ret WHERE 1=1 {(requestPar.beginPosition != null ? $" AND rn >= {requestPar.beginPosition.Value}" : "")} {(requestPar.endPosition != null ? $" AND rn <= {requestPar.endPosition.Value}" : "")} ; set ARITHABORT OFF ";

            try
            {
                var dtoList = _dbContext.SqlQuery<TReportDTO>(sql, System.Data.CommandType.Text, para.ToArray()).ToList();

                // Called after mapping and before the rows are added, so an override can change or
                // replace the list through the ref parameter.
                BackBeforeHanddler(ref dtoList);

                gridResponseDTO.rows.AddRange(dtoList);
                CustomResponse(gridResponseDTO);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);

                gridResponseDTO.success = false;
                gridResponseDTO.message = ex.Message;
            }

            return gridResponseDTO;
        }

        public virtual void BackBeforeHanddler(ref List<TReportDTO> dto) {
        }

        protected virtual void CustomResponse(GridResponseDTO responseDTO)
        { 
            
        }

        /// <summary>
        /// Base returns empty SQL and no parameters, which makes both QueryReportSummary and Query
        /// throw; report services override it.
        /// </summary>
        protected virtual string GetSqlString(Dictionary<string, JToken> conditions, out List<FakeParameter> parameters)
        {
            parameters = new List<FakeParameter>();
            return "";
        }

        /// <summary>
        /// An empty result means only COUNT(1) is selected; otherwise the text is appended after a
        /// comma as extra aggregate columns over det.
        /// </summary>
        protected virtual string GetSumSqlString(Dictionary<string, JToken> conditions)
        {
            return "";
        }

        protected ReportSumDTO QueryReportSummary(Dictionary<string, JToken> conditions)
        {
            var para = new List<FakeParameter>();
            string sql = this.GetSqlString(conditions, out para);

            // A parameter carrying an ExplicitParameter, such as a table-valued SqlParameter, is
            // passed as is; the rest become plain SqlParameters built from name and value for the
            // data table helper.
            List<DbParameter> sqlParameter = new List<DbParameter>();
            foreach (var newPara in para)
            {
                DbParameter _param = newPara.ExplicitParameter as SqlParameter;
                sqlParameter.Add(_param == null ? new SqlParameter(newPara.Name, newPara.Value) : _param as SqlParameter);
            }

            string summarySql = this.GetSumSqlString(conditions);

            string filter = "";
            if (conditions.ContainsKey("filter"))
            {
                filter = conditions["filter"].ToObject<string>();
            }

            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", "参数变量【{0}】不能为空值，请确认");
            }

            // Example: with a summary of "SUM(x) x" the statement selects COUNT(1) AS total and
            // SUM(x) x over the filtered rows, yielding a single aggregate row.
            sql = $@"set ARITHABORT ON;  WITH det AS({sql}) SELECT COUNT(1) AS total {(!string.IsNullOrEmpty(summarySql) ? ("," + summarySql) : "")} FROM det WHERE 1=1 {(!string.IsNullOrEmpty(filter) ? $"AND {filter}" : "")} ;set ARITHABORT OFF  ";

            var sumDto = new ReportSumDTO();

            try
            {
                var result = _dbHelper.ExecuteQueryAsDataTable(sql, System.Data.CommandType.Text, sqlParameter.ToArray());
                if (result.Rows.Count > 0)
                {
                    DataRow row = result.Rows[0];
                    // Only the first row's total is read; an empty result leaves total at its
                    // default and adds no footer rows.
                    sumDto.total = int.Parse(row["total"].ToString());

                    // The same result row is also mapped to TReportDTO to become a footer row.
                    sumDto.rows.AddRange(result.CreateDataReader().ToList<TReportDTO>());

                    var level = 0;
                    // Footer rows are numbered 0, 1, 2 and so on in result order through the
                    // captured counter.
                    sumDto.rows.ForEach(r => r.level = level++);
                }
            }
            catch (Exception ex)
            {
                // The inner exception's message is logged when there is one, and the original
                // exception is rethrown for Query to turn into a failed response.
                Logger.Error((ex.InnerException ?? ex).Message);
                throw;
            }

            return sumDto;
        }
    }
}
