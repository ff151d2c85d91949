/*
 * Replaces downloaded rebate plans in the branch database, along with the branches each plan
 * applies to and its detail rows. HandleData reads the plan list from the response and builds one
 * shared plan_no IN list. It gets an insert statement for each of the three tables from
 * CreateInsertSql. In one transaction it deletes the old rows from all three tables, inserts
 * branch rows, detail rows and the plan for each model, and records the response timestamp in
 * t_transfer_endpoint. It returns the plan count on success, 0 for an empty list and -1 when a
 * statement can't be built or a step throws; a failed transaction is rolled back.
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
    /// 会员方案数据下载处理器
    /// </summary>
    public class VipRebatePlanDownloadHandler : DownloadHandler, ICustomDownloadHandler
    {
        /// <summary>
        /// Deleting by plan_no in all three tables before inserting makes a repeated download
        /// replace a plan's branches and details instead of adding to them.
        /// </summary>
        public int HandleData(DownloadParameter downloadParameter, DownloadResponseDTO responseDTO)
        {
            var dataList = (responseDTO as DataTransResponseDTO).GetResponseData<List<VipRebatePlan>>();
            this.ReportProgress($"获取到：{dataList?.Count ?? 0}条数据");
            // An empty list returns 0 before any statement is built or any transaction is opened,
            // leaving the endpoint timestamp unchanged.
            if (dataList == null || dataList.Count <= 0) return 0;

            int sidx = 0;
            // The counter numbers the parameters in list order: two plans give @p0 and @p1, each a
            // VarChar(20) carrying that plan's plan_no.
            var fakeParameters = dataList.Select(p => new FakeMsSqlParameter(string.Format("@p{0}", sidx++), p.plan_no) { SqlDbType = SqlDbType.VarChar, Size = 20 }).OfType<FakeParameter>().ToList();
            // All three deletes share this clause, since each of the three tables is filtered on
            // plan_no.
            var whereSql = string.Format("[plan_no] IN ( {0} )", string.Join(", ", fakeParameters.Select(n => n.Name)));

            #region 生成插入语句

            //-------------------1、会员方案-------------------
            string tableName = downloadParameter.TableName;
            //生成写入SQL
            var insertSql = CreateInsertSql(tableName, typeof(VipRebatePlan), downloadParameter);
            // CreateInsertSql has already reported the problem when it returns empty, so -1 is
            // returned without touching the database.
            if (string.IsNullOrEmpty(insertSql)) return -1;
            string deleteSql = string.Format("DELETE FROM [dbo].[{0}] WHERE {1}", tableName, whereSql);

            //-------------------2、使用分店-------------------
            tableName = "t_vip_rebate_plan_branch";
            //生成写入SQL
            var insertBranch = CreateInsertSql(tableName, typeof(VipRebatePlanBranch), downloadParameter);
            if (string.IsNullOrEmpty(insertBranch)) return -1;
            string deleteBranch = string.Format("DELETE FROM [dbo].[{0}] WHERE {1}", tableName, whereSql);

            //-------------------3、方案明细-------------------
            tableName = "t_vip_rebate_plan_detail";
            //生成写入SQL
            var insertDetail = CreateInsertSql(tableName, typeof(VipRebatePlanDetail), downloadParameter);
            if (string.IsNullOrEmpty(insertDetail)) return -1;
            string deleteDetail = string.Format("DELETE FROM [dbo].[{0}] WHERE {1}", tableName, whereSql);

            #endregion

            try
            {
                this._dbContext.Session.BeginTransaction();

                #region 删除数据

                // Each of the three deletes gets a fresh clone of the same parameters, and all
                // three run before any insert.
                this._dbContext.Session.ExecuteNonQuery(deleteSql, System.Data.CommandType.Text, ParameterUtils.Clone(fakeParameters).ToArray());
                this._dbContext.Session.ExecuteNonQuery(deleteBranch, System.Data.CommandType.Text, ParameterUtils.Clone(fakeParameters).ToArray());
                this._dbContext.Session.ExecuteNonQuery(deleteDetail, System.Data.CommandType.Text, ParameterUtils.Clone(fakeParameters).ToArray());

                #endregion

                #region 插入数据

                foreach (var model in dataList)
                {
                    // For every plan, its branch rows and detail rows are written before the plan
                    // row itself; each object fills the @column parameters of the matching
                    // statement.
                    model.Branches.ForEach(b => this._dbContext.SqlQuery(insertBranch, b, CommandType.Text));
                    model.Details.ForEach(b => this._dbContext.SqlQuery(insertDetail, b, CommandType.Text));
                    this._dbContext.SqlQuery(insertSql, model, CommandType.Text);
                }

                #endregion

                #region 更新结束时间戳

                // Upserts this table's endpoint row with the response timestamp; end_cm_com_no is
                // set only when the row is first inserted. Being inside the transaction, the
                // timestamp moves only when the plan data commits.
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
                // Logged only after commit; the comma-joined plan numbers are carried in the Error
                // field while Success is true.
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
                // The rollback covers all three tables, so a failure partway through leaves the
                // earlier rows intact.
                this._dbContext.Session.RollbackTransaction();
                this.DownloadError(ex.Message, downloadParameter, ex);
                return -1;
            }
        }

        /// <summary>
        /// Builds the insert from the local table schema, using the columns that GetMatchedColumns
        /// pairs with the DTO type. A missing schema or a failed match is reported through
        /// DownloadError and returns an empty string.
        /// </summary>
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
            // Identity columns are dropped from both lists, and both lists are built from the same
            // filtered columns, so each [name] sits in the same position as its @name.
            string insertColumns = string.Join(", ", columns.Where(c => !c.IsIdentity).Select(c => string.Format("[{0}]", c.ColumnName)));
            string insertValues = string.Join(", ", columns.Where(c => !c.IsIdentity).Select(c => string.Format("@{0}", c.ColumnName)));
            return string.Format("INSERT INTO [dbo].[{0}] ( {1} ) VALUES ( {2} )", tableName, insertColumns, insertValues);
        }
    }
}
