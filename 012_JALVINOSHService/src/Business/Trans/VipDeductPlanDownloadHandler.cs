/*
 * Replaces downloaded commission plans and their detail rows in the branch database. HandleData
 * reads the plan list from the head-office response and builds a delete keyed on plan_no for each
 * table. It gets each table's insert statement from CreateInsertSql. Inside one transaction it
 * runs the deletes, the inserts and an update of the transfer-endpoint timestamp. It returns the
 * plan count on success, 0 for an empty batch and -1 when a statement can't be built or a step
 * throws.
 */
using EVMETOR.Core.Data.Flying;
using EVMETOR.SH.Trans.Contracts;
using EVMETOR.SH.Trans.Contracts.DTO;
using EVMETOR.SH.Trans.Contracts.DTO.Trans;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace JALVINO.SH.Service.Business.Trans
{
    /// <summary>
    /// 分销提成数据下载处理器
    /// </summary>
    public class VipDeductPlanDownloadHandler : DownloadHandler, ICustomDownloadHandler
    {
        /// <summary>
        /// Both tables are cleared by plan_no before inserting, so downloading the same plans again
        /// replaces their rows instead of adding duplicates.
        /// </summary>
        public int HandleData(DownloadParameter downloadParameter, DownloadResponseDTO responseDTO)
        {
            var dataList = (responseDTO as DataTransResponseDTO).GetResponseData<List<VipDeductPlan>>();

            this.ReportProgress($"获取到：{dataList?.Count ?? 0}条数据");

            // An empty or missing list returns 0 before any SQL is built, so no transaction is
            // opened and the endpoint timestamp stays where it was.
            if (dataList == null || dataList.Count <= 0) return 0;

            int sidx = 0;
            // One parameter per plan, named by the shared counter: three plans give @p0, @p1 and
            // @p2, each a VarChar(20) holding that plan's plan_no.
            var fakeParameters = dataList.Select(p => new FakeMsSqlParameter(string.Format("@p{0}", sidx++), p.plan_no) { SqlDbType = SqlDbType.VarChar, Size = 20 }).OfType<FakeParameter>().ToList();

            var whereSql = string.Format("[plan_no] IN ( {0} )", string.Join(", ", fakeParameters.Select(n => n.Name)));

            #region 生成插入语句

            //-------------------1、分销提成-------------------
            string tableName = downloadParameter.TableName;
            //生成写入SQL
            var insertSql = CreateInsertSql(tableName, typeof(VipDeductPlan), downloadParameter);
            // An empty statement means CreateInsertSql has already reported the error, so
            // returning -1 here skips the transaction entirely.
            if (string.IsNullOrEmpty(insertSql)) return -1;
            string deleteSql = string.Format("DELETE FROM [dbo].[{0}] WHERE {1}", tableName, whereSql);

            //-------------------2、分销提成明细-------------------
            tableName = "t_vip_father_card_detail";
            //生成写入SQL
            var insertDetail = CreateInsertSql(tableName, typeof(VipDeductDetail), downloadParameter);
            if (string.IsNullOrEmpty(insertDetail)) return -1;
            // The detail table is filtered with the same IN list as the plan table, so a resent
            // plan loses its old detail rows too.
            string deleteDetail = string.Format("DELETE FROM [dbo].[{0}] WHERE {1}", tableName, whereSql);

            #endregion

            try
            {
                this._dbContext.Session.BeginTransaction();

                #region 删除数据

                // Each delete gets its own cloned parameter set built from the same plan numbers.
                this._dbContext.Session.ExecuteNonQuery(deleteSql, System.Data.CommandType.Text, ParameterUtils.Clone(fakeParameters).ToArray());
                this._dbContext.Session.ExecuteNonQuery(deleteDetail, System.Data.CommandType.Text, ParameterUtils.Clone(fakeParameters).ToArray());

                #endregion

                #region 插入数据

                foreach (var model in dataList)
                {
                    // Detail rows go in before their parent plan, and each object supplies the
                    // values for the @column names in its insert statement.
                    model.Details.ForEach(b => this._dbContext.SqlQuery(insertDetail, b, CommandType.Text));
                    this._dbContext.SqlQuery(insertSql, model, CommandType.Text);
                }

                #endregion

                #region 更新结束时间戳

                // Inserts the endpoint row on first use and updates it afterwards; end_cm_com_no
                // is only written on that insert. Because this runs inside the transaction, the
                // timestamp advances only if the data writes commit.
                this._dbContext.SqlQuery(@"IF NOT EXISTS(SELECT 1 FROM t_transfer_endpoint WHERE com_table = @com_table) 
                    BEGIN INSERT INTO dbo.t_transfer_endpoint(com_table, end_timestamp, end_cm_com_no, update_date) VALUES(@com_table, @end_timestamp, @end_cm_com_no, @update_date) END ELSE 
                    BEGIN UPDATE dbo.t_transfer_endpoint SET end_timestamp = @end_timestamp, update_date = @update_date WHERE com_table = @com_table END", new
                {
                    com_table = downloadParameter.TableName,
                    end_timestamp = responseDTO.CurrentTimestamp,
                    end_cm_com_no = -1,
                    update_date = DateTime.Now
                }, System.Data.CommandType.Text);

                #endregion

                this._dbContext.Session.CommitTransaction();

                //写入日志
                var planNos = string.Join(", ", dataList.Select(x => x.plan_no));
                this.WriteTransLog(new DataTransLogDTO
                {
                    Dir = TransDirection.Download,
                    DisplayName = string.Empty,
                    TableName = downloadParameter.TableName,
                    Error = planNos,
                    Success = true,
                    ElapsedTime = (decimal)this.ExecuteTime,
                    RowCount = dataList.Count,
                    TransTime = DateTime.Now
                });

                return dataList.Count;
            }
            catch (Exception ex)
            {
                // Rolling back undoes the deletes as well, so a failed batch leaves the earlier
                // plan rows in place.
                this._dbContext.Session.RollbackTransaction();
                this.DownloadError(ex.Message, downloadParameter, ex);
                return -1;
            }
        }

        private string CreateInsertSql(string tableName, Type dtoType, DownloadParameter p)
        {
            string typeNameError = string.Empty;
            var schema = _dbHelper.GetTableSchema(tableName);
            if (schema == null)
            {
                DownloadError(string.Format("{0}写入时发生错误：本地找不到表结构信息。", tableName), p);
                return string.Empty;
            }

            var columns = GetMatchedColumns(schema, dtoType, ref typeNameError);
            if (columns == null) { DownloadError(typeNameError, p); return string.Empty; }
            // Identity columns are left out of both lists, and both lists come from the same
            // filtered sequence, so names and parameters line up: columns A and B give ( [A], [B]
            // ) VALUES ( @A, @B ).
            string insertColumns = string.Join(", ", columns.Where(c => !c.IsIdentity).Select(c => string.Format("[{0}]", c.ColumnName)));
            string insertValues = string.Join(", ", columns.Where(c => !c.IsIdentity).Select(c => string.Format("@{0}", c.ColumnName)));
            return string.Format("INSERT INTO [dbo].[{0}] ( {1} ) VALUES ( {2} )", tableName, insertColumns, insertValues);
        }
    }
}
