/*
 * Uploads four store tables to head office in steps: member POS transactions, their line items,
 * stored-value card payments and points movements. Each Upload method runs the same cycle. It
 * reads the last confirmed row version for its table from t_transfer_endpoint and queries up to
 * 500 newer rows in row-version order. It copies those rows into DTOs, posts the list to a
 * DataTrans path and, on success, saves the batch's highest row version back to
 * t_transfer_endpoint before writing a transfer log entry. The cycle repeats until a query finds
 * nothing newer or a post fails. All methods share _tableName and _sw, and each sets _tableName
 * before any use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using EVMETOR.SH.Trans.Contracts.DTO.Trans;
using EVMETOR.SH.Trans.Contracts.DTO;
using EVMETOR.Core.Data;

namespace JALVINO.SH.Service.Business.Trans
{
    /// <summary>
    /// 会员流水上传
    /// </summary>
    public class VipSaleFlowHandler : BaseTransHandler
    {
        /// <summary>
        /// 计时器
        /// </summary>
        private Stopwatch _sw;

        /// <summary>
        /// 表名字
        /// </summary>
        private string _tableName = "";

        /// <summary>
        /// 会员流水上传
        /// </summary>
        public VipSaleFlowHandler() : base("")
        {
            //流水上传
            _sw = new Stopwatch();
        }

        /// <summary>
        /// 数据上传
        /// </summary>
        public void UploadData()
        {

        }
        /// <summary>
        /// 会员POS流水
        /// </summary>
        public void UploadPosFlow()
        {
            // Any exception ends the whole method through the catch below, whether it comes from a
            // query, a cast, the post or the endpoint write. Batches already confirmed stay
            // recorded in t_transfer_endpoint, so the next call resumes after the last one saved.
            try
            {
                // _tableName is both the key into t_transfer_endpoint and the TableName written to
                // the log, so it must be set before the lookup below.
                this._tableName = "t_rm_posflow";
                List<SqlParameter> paras = new List<SqlParameter>();
                //获取上次的TIMESTAMP
                ReportProgress(string.Format("获取需要上传的会员POS流水数据开始"));
                // Reads the saved high-water mark, which is the timestamp (rowversion) value of
                // the last row this table had confirmed by head office.
                object dbTimestamp = this._dbHelper.ExecuteQueryAsSingle("SELECT end_timestamp FROM t_transfer_endpoint WHERE com_table=@com_table", CommandType.Text, new SqlParameter[] { new SqlParameter("@com_table", _tableName) });
                byte[] endTimestamp = new byte[8];
                // When the lookup gives null, no endpoint row exists yet for this table, and the
                // newly allocated 8-byte array stays as the starting bound.
                if (dbTimestamp != null)
                {
                    //如果数据库有记录则从数据库获取
                    endTimestamp = (byte[])dbTimestamp;
                }
                // Each pass sends one batch, and the loop returns when a query finds nothing
                // above endTimestamp or a post fails. Example: 1,200 qualifying rows go up as 500,
                // 500 and 200, and the fourth query comes back empty.
                while (true)
                {
                    // The same parameter list is later refilled for the endpoint write, so it is
                    // cleared and rebuilt with the current bound at the top of every pass.
                    paras.Clear();
                    paras.Add(new SqlParameter("@timestamp", endTimestamp));


                    // Selects transactions tied to a member: either vip_no is non-blank after
                    // trimming, or the same pos_no has a stored-value payment (pay_way 'SAV') with
                    // a non-blank card_no. TOP 500 with ORDER BY TIMESTAMP makes each batch the
                    // oldest unsent rows. The last row read therefore carries the batch's highest
                    // row version, and the strict > skips everything already sent.
                    DataTable dt = this._dbHelper.ExecuteQueryAsDataTable("SELECT top 500 * FROM t_rm_posflow WHERE ((vip_no IS NOT NULL AND vip_no != '' AND LTRIM(RTRIM(vip_no)) != '') OR (pos_no IN (SELECT pos_no FROM dbo.t_rm_pospay WHERE card_no IS NOT NULL AND card_no != '' AND  LTRIM(RTRIM(card_no)) != '' AND pay_way='SAV' ))  )AND timestamp >@timestamp ORDER BY TIMESTAMP"
, CommandType.Text, paras.ToArray());

                    //没有数据上传，退出
                    if (dt == null || dt.Rows.Count <= 0)
                    {
                        //没有数据上传，退出
                        ReportProgress(string.Format("没有要上传的会员POS流水数据"));
                        // An empty result is the normal end of the cycle and leaves the saved
                        // endpoint untouched.
                        return;
                    }
                    byte[] rowTimestamp = new byte[6];
                    List<JALVINO.SH.Service.DTO.VipPosFlowDTO> list = new List<JALVINO.SH.Service.DTO.VipPosFlowDTO>();
                    //扩充实体模型，开始wrap数据
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        JALVINO.SH.Service.DTO.VipPosFlowDTO li = new JALVINO.SH.Service.DTO.VipPosFlowDTO();
                        // Null numeric columns become 0, while text columns go through ToString,
                        // which turns DBNull into an empty string.
                        li.com_no = dt.Rows[i]["com_no"] == DBNull.Value ? 0 : Convert.ToInt32(dt.Rows[i]["com_no"]);
                        li.pos_no = dt.Rows[i]["pos_no"].ToString();
                        li.flow_no = dt.Rows[i]["flow_no"].ToString();
                        li.branch_no = dt.Rows[i]["branch_no"].ToString();
                        li.oper_id = dt.Rows[i]["oper_id"].ToString();
                        li.vip_no = dt.Rows[i]["vip_no"].ToString();
                        li.oper_date = dt.Rows[i]["oper_date"] == DBNull.Value ? (DateTime?)null : (DateTime?)Convert.ToDateTime(dt.Rows[i]["oper_date"]);
                        li.remote_flag = dt.Rows[i]["remote_flag"].ToString();
                        li.shift_no = dt.Rows[i]["shift_no"].ToString();
                        li.com_flag = dt.Rows[i]["com_flag"].ToString();
                        li.posid = dt.Rows[i]["posid"].ToString();
                        // A null uptime is replaced with the local time at the moment of reading,
                        // whereas oper_date above stays null.
                        li.uptime = dt.Rows[i]["uptime"] == DBNull.Value ? DateTime.Now : Convert.ToDateTime(dt.Rows[i]["uptime"]);
                        li.voucher_no = dt.Rows[i]["voucher_no"].ToString();
                        li.flowno_rand = dt.Rows[i]["flowno_rand"].ToString();
                        li.paysum_flag = dt.Rows[i]["paysum_flag"].ToString();
                        li.exchange_flag = dt.Rows[i]["exchange_flag"].ToString();
                        li.kz_no = dt.Rows[i]["kz_no"].ToString();
                        li.scs_flag = dt.Rows[i]["scs_flag"].ToString();
                        li.points_flag = dt.Rows[i]["points_flag"].ToString();
                        // Rows arrive in ascending timestamp order, so after the loop endTimestamp
                        // holds the largest row version in this batch. That value becomes the next
                        // query's lower bound and, on success, the saved endpoint.
                        rowTimestamp = (byte[])dt.Rows[i]["timestamp"];
                        endTimestamp = rowTimestamp;
                        list.Add(li);
                    }
                    ReportProgress(string.Format("获取需要上传的会员POS流水数据结束"));

                    //执行上传
                    this._sw.Restart();
                    ReportProgress(string.Format("开始上传..."));
                    // Posts the whole batch as one list. The returned Success flag alone decides
                    // whether the endpoint is saved below.
                    DataTransResponseDTO res = HttpDownloader.PostData<EVMETOR.SH.Trans.Contracts.DTO.Trans.DataTransResponseDTO>("/DataTrans/UploadPosFlowVip", list, 100000);
                    // The stopwatch is still running when this message is built, so the time shown
                    // covers the post alone.
                    ReportProgress(string.Format("上传会员POS流水数据{0}.耗时：{1}ms", res.Success ? "成功！" : "失败！", _sw.ElapsedMilliseconds.ToString()));
                    paras.Clear();
                    paras.Add(new SqlParameter("@com_table", _tableName));
                    // endTimestamp at this point is the last row's value from the current batch,
                    // not the value read before the loop.
                    paras.Add(new SqlParameter("@end_timestamp", endTimestamp));
                    // end_cm_com_no is written only by the INSERT branch below, so an existing
                    // endpoint row keeps its old end_cm_com_no.
                    paras.Add(new SqlParameter("@end_cm_com_no", -1));
                    paras.Add(new SqlParameter("@update_date", DateTime.Now));
                    //上传成功，记录本次上传的最大timestamp
                    if (res.Success)
                    {
                        // This insert-or-update is keyed on com_table and keeps exactly one
                        // endpoint row per table.
                        this._dbHelper.ExecuteNonQuery(@"IF NOT EXISTS(SELECT 1 FROM t_transfer_endpoint WHERE com_table = @com_table) 
                    BEGIN INSERT INTO dbo.t_transfer_endpoint(com_table, end_timestamp, end_cm_com_no, update_date) VALUES(@com_table, @end_timestamp, @end_cm_com_no, @update_date) END ELSE 
                    BEGIN UPDATE dbo.t_transfer_endpoint SET end_timestamp = @end_timestamp, update_date = @update_date WHERE com_table = @com_table END",
                        CommandType.Text, paras.ToArray());
                    }
                    // Stopping the clock here makes the logged ElapsedTime cover the post plus the
                    // endpoint write. RowCount in the entry is this batch's size, at most 500.
                    _sw.Stop();
                    //写日志
                    WriteTransLog(
                        new DataTransLogDTO
                        {
                            Dir = TransDirection.Upload,
                            DisplayName = "会员POS流水数据",
                            TableName = _tableName,
                            ElapsedTime = (decimal)_sw.ElapsedMilliseconds,
                            RowCount = dt.Rows.Count,
                            Success = res.Success,
                            TransTime = DateTime.Now
                        });
                    if (!res.Success)
                    {
                        return;
                    }


                }

            }
            catch (Exception ex)
            {
                // Only the message text is logged, not the stack trace.
                Logger.Error("上传会员POS流水数据异常:" + ex.Message);

            }
        }
        /// <summary>
        /// 会员POS消费
        /// </summary>
        public void UploadPosSale()
        {
            try
            {
                // Line items have their own endpoint row under t_rm_possale, separate from
                // t_rm_posflow's, so the two tables advance independently.
                this._tableName = "t_rm_possale";
                List<SqlParameter> paras = new List<SqlParameter>();
                //获取上次的TIMESTAMP
                ReportProgress(string.Format("获取需要上传的会员POS消费数据开始"));
                // Reads the high-water mark in the same way as UploadPosFlow, under this table's
                // own key.
                object dbTimestamp = this._dbHelper.ExecuteQueryAsSingle("SELECT end_timestamp FROM t_transfer_endpoint WHERE com_table=@com_table", CommandType.Text, new SqlParameter[] { new SqlParameter("@com_table", _tableName) });
                byte[] endTimestamp = new byte[8];
                if (dbTimestamp != null)
                {
                    //如果数据库有记录则从数据库获取
                    endTimestamp = (byte[])dbTimestamp;
                }
                while (true)
                {
                    paras.Clear();
                    // On the first pass the bound is the value read above, and after that it is
                    // the previous batch's last row version.
                    paras.Add(new SqlParameter("@timestamp", endTimestamp));


                    // Picks line items whose pos_no belongs to a member transaction, applying the
                    // vip_no/SAV-card test from UploadPosFlow to t_rm_posflow inside the subquery.
                    // AND binds tighter than OR, so the test reads as (non-blank vip_no) OR (SAV
                    // card payment). The timestamp bound and the ordering apply to t_rm_possale's
                    // own column.
                    DataTable dt = this._dbHelper.ExecuteQueryAsDataTable(@"SELECT top 500 * FROM t_rm_possale WHERE (pos_no IN (SELECT  pos_no FROM  t_rm_posflow  WHERE (vip_no IS NOT NULL AND vip_no != ''  AND  LTRIM(RTRIM(vip_no)) != '' OR (pos_no IN (SELECT pos_no FROM dbo.t_rm_pospay WHERE card_no IS NOT NULL AND card_no != '' AND  LTRIM(RTRIM(card_no)) != '' AND pay_way='SAV'))  ))  )AND timestamp >@timestamp ORDER BY TIMESTAMP"
, CommandType.Text, paras.ToArray());

                    //没有数据上传，退出
                    if (dt == null || dt.Rows.Count <= 0)
                    {
                        //没有数据上传，退出
                        ReportProgress(string.Format("没有要上传的会员POS消费数据"));
                        // No newer line items means the cycle ends here and the endpoint stays as
                        // it was.
                        return;
                    }
                    byte[] rowTimestamp = new byte[6];
                    List<JALVINO.SH.Service.DTO.VipPosSaleDTO> list = new List<JALVINO.SH.Service.DTO.VipPosSaleDTO>();
                    //扩充实体模型，开始wrap数据
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        JALVINO.SH.Service.DTO.VipPosSaleDTO li = new JALVINO.SH.Service.DTO.VipPosSaleDTO();
                        // Every numeric column defaults to 0 on null, so a null price, quantity or
                        // discount uploads as zero rather than as null.
                        li.com_no = dt.Rows[i]["com_no"] == DBNull.Value ? 0 : Convert.ToInt32(dt.Rows[i]["com_no"]);
                        li.pos_no = dt.Rows[i]["pos_no"].ToString();
                        li.flow_id = dt.Rows[i]["flow_id"] == DBNull.Value ? 0 : Convert.ToInt32(dt.Rows[i]["flow_id"]);
                        li.item_no = dt.Rows[i]["item_no"].ToString();
                        li.source_price = dt.Rows[i]["source_price"] == DBNull.Value ? 0 : Convert.ToDecimal(dt.Rows[i]["source_price"]);
                        li.sale_price = dt.Rows[i]["sale_price"] == DBNull.Value ? 0 : Convert.ToDecimal(dt.Rows[i]["sale_price"]);
                        li.sale_qnty = dt.Rows[i]["sale_qnty"] == DBNull.Value ? 0 : Convert.ToDecimal(dt.Rows[i]["sale_qnty"]);
                        li.sale_money = dt.Rows[i]["sale_money"] == DBNull.Value ? 0 : Convert.ToDecimal(dt.Rows[i]["sale_money"]);
                        li.sell_way = dt.Rows[i]["sell_way"].ToString();
                        li.spec_flag = dt.Rows[i]["spec_flag"].ToString();
                        li.pref_amt = dt.Rows[i]["pref_amt"] == DBNull.Value ? 0 : Convert.ToDecimal(dt.Rows[i]["pref_amt"]);
                        li.in_price = dt.Rows[i]["in_price"] == DBNull.Value ? 0 : Convert.ToDecimal(dt.Rows[i]["in_price"]);
                        li.chr_stan = dt.Rows[i]["chr_stan"].ToString();
                        li.spec_sheet_no = dt.Rows[i]["spec_sheet_no"].ToString();
                        li.pr_spec_sheet_no = dt.Rows[i]["pr_spec_sheet_no"].ToString();
                        li.pr_spec_pref_amt = dt.Rows[i]["pr_spec_pref_amt"] == DBNull.Value ? 0 : Convert.ToDecimal(dt.Rows[i]["pr_spec_pref_amt"]);
                        li.ot_spec_sheet_no = dt.Rows[i]["ot_spec_sheet_no"].ToString();
                        li.ot_spec_pref_amt = dt.Rows[i]["ot_spec_pref_amt"] == DBNull.Value ? 0 : Convert.ToDecimal(dt.Rows[i]["ot_spec_pref_amt"]);
                        li.item_no_Fresh = dt.Rows[i]["item_no_Fresh"].ToString();
                        li.sale_man = dt.Rows[i]["sale_man"].ToString();
                        li.counter_no = dt.Rows[i]["counter_no"].ToString();
                        li.kz_flag = dt.Rows[i]["kz_flag"].ToString();
                        // update_date is the only field in this mapping that can stay null.
                        li.update_date = dt.Rows[i]["update_date"] == DBNull.Value ? (DateTime?)null : (DateTime?)Convert.ToDateTime(dt.Rows[i]["update_date"]);
                        // This tracks the running high-water mark as in UploadPosFlow: the last
                        // row of the ordered batch wins.
                        rowTimestamp = (byte[])dt.Rows[i]["timestamp"];
                        endTimestamp = rowTimestamp;
                        list.Add(li);
                    }
                    ReportProgress(string.Format("获取需要上传的会员POS消费数据结束"));

                    //执行上传
                    this._sw.Restart();
                    ReportProgress(string.Format("开始上传..."));
                    // The item list goes to the line-item path. Success here governs only this
                    // table's endpoint.
                    DataTransResponseDTO res = HttpDownloader.PostData<EVMETOR.SH.Trans.Contracts.DTO.Trans.DataTransResponseDTO>("/DataTrans/UploadPosSaleVip", list, 100000);
                    ReportProgress(string.Format("上传会员POS消费数据{0}.耗时：{1}ms", res.Success ? "成功！" : "失败！", _sw.ElapsedMilliseconds.ToString()));
                    paras.Clear();
                    paras.Add(new SqlParameter("@com_table", _tableName));
                    paras.Add(new SqlParameter("@end_timestamp", endTimestamp));
                    paras.Add(new SqlParameter("@end_cm_com_no", -1));
                    paras.Add(new SqlParameter("@update_date", DateTime.Now));
                    //上传成功，记录本次上传的最大timestamp
                    if (res.Success)
                    {
                        // This upsert saves this batch's maximum under the t_rm_possale key.
                        this._dbHelper.ExecuteNonQuery(@"IF NOT EXISTS(SELECT 1 FROM t_transfer_endpoint WHERE com_table = @com_table) 
                    BEGIN INSERT INTO dbo.t_transfer_endpoint(com_table, end_timestamp, end_cm_com_no, update_date) VALUES(@com_table, @end_timestamp, @end_cm_com_no, @update_date) END ELSE 
                    BEGIN UPDATE dbo.t_transfer_endpoint SET end_timestamp = @end_timestamp, update_date = @update_date WHERE com_table = @com_table END",
                        CommandType.Text, paras.ToArray());
                    }
                    // ElapsedTime again spans the post and the endpoint write.
                    _sw.Stop();
                    //写日志
                    WriteTransLog(
                        new DataTransLogDTO
                        {
                            Dir = TransDirection.Upload,
                            DisplayName = "会员POS消费数据",
                            TableName = _tableName,
                            ElapsedTime = (decimal)_sw.ElapsedMilliseconds,
                            RowCount = dt.Rows.Count,
                            Success = res.Success,
                            TransTime = DateTime.Now
                        });
                    if (!res.Success)
                    {
                        return;
                    }


                }

            }
            catch (Exception ex)
            {
                // The exception ends all remaining batches for this call, and confirmed batches
                // stay saved.
                Logger.Error("上传会员POS消费数据异常:" + ex.Message);

            }
        }
        /// <summary>
        /// POS付款->储值卡流水表
        /// </summary>
        public void UploadCardPayList()
        {
            try
            {
                // Stored-value card payments are tracked under the t_rm_card_paylist key.
                this._tableName = "t_rm_card_paylist";
                List<SqlParameter> paras = new List<SqlParameter>();
                //获取上次的TIMESTAMP
                ReportProgress(string.Format("获取需要上传的会员POS储值卡付款流水开始"));
                object dbTimestamp = this._dbHelper.ExecuteQueryAsSingle("SELECT end_timestamp FROM t_transfer_endpoint WHERE com_table=@com_table", CommandType.Text, new SqlParameter[] { new SqlParameter("@com_table", _tableName) });
                // When no endpoint row exists, this freshly allocated array remains the bound for
                // the first query.
                byte[] endTimestamp = new byte[8];
                if (dbTimestamp != null)
                {
                    //如果数据库有记录则从数据库获取
                    endTimestamp = (byte[])dbTimestamp;
                }
                while (true)
                {
                    paras.Clear();
                    paras.Add(new SqlParameter("@timestamp", endTimestamp));


                    // There is no member filter, so every card payment row newer than the bound is
                    // sent, 500 at a time, in row-version order.
                    DataTable dt = this._dbHelper.ExecuteQueryAsDataTable(@"SELECT top 500 * FROM t_rm_card_paylist WHERE  timestamp >@timestamp ORDER BY TIMESTAMP"
, CommandType.Text, paras.ToArray());

                    //没有数据上传，退出
                    if (dt == null || dt.Rows.Count <= 0)
                    {
                        //没有数据上传，退出
                        ReportProgress(string.Format("没有要上传的会员POS储值卡付款流水"));
                        return;
                    }
                    byte[] rowTimestamp = new byte[6];
                    List<JALVINO.SH.Service.DTO.VipCardPayDTO> list = new List<JALVINO.SH.Service.DTO.VipCardPayDTO>();
                    //扩充实体模型，开始wrap数据
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        JALVINO.SH.Service.DTO.VipCardPayDTO li = new JALVINO.SH.Service.DTO.VipCardPayDTO();
                        li.flow_no = dt.Rows[i]["flow_no"].ToString();
                        li.card_type = dt.Rows[i]["card_type"].ToString();
                        li.card_id = dt.Rows[i]["card_id"].ToString();
                        // amount, residual_amt and vip_acc are read as decimal with 0 for null,
                        // while pay_time keeps null.
                        li.amount = dt.Rows[i]["amount"] == DBNull.Value ? 0 : Convert.ToDecimal(dt.Rows[i]["amount"]);
                        li.pay_time = dt.Rows[i]["pay_time"] == DBNull.Value ? (DateTime?)null : (DateTime?)Convert.ToDateTime(dt.Rows[i]["pay_time"]);
                        li.other1 = dt.Rows[i]["other1"].ToString();
                        li.other2 = dt.Rows[i]["other2"].ToString();
                        li.branch_no = dt.Rows[i]["branch_no"].ToString();
                        li.residual_amt = dt.Rows[i]["residual_amt"] == DBNull.Value ? 0 : Convert.ToDecimal(dt.Rows[i]["residual_amt"]);
                        li.com_flag = dt.Rows[i]["com_flag"].ToString();
                        li.vip_acc = dt.Rows[i]["vip_acc"] == DBNull.Value ? 0 : Convert.ToDecimal(dt.Rows[i]["vip_acc"]);
                        // After the loop this holds the batch's highest row version and is used as
                        // the next bound.
                        rowTimestamp = (byte[])dt.Rows[i]["timestamp"];
                        endTimestamp = rowTimestamp;
                        list.Add(li);
                    }
                    ReportProgress(string.Format("获取需要上传的会员POS储值卡付款流水结束"));

                    //执行上传
                    this._sw.Restart();
                    ReportProgress(string.Format("开始上传..."));
                    // The card payment list is posted to its own path, and its Success flag
                    // controls the endpoint write below.
                    DataTransResponseDTO res = HttpDownloader.PostData<EVMETOR.SH.Trans.Contracts.DTO.Trans.DataTransResponseDTO>("/DataTrans/UploadCardPayList", list, 100000);
                    ReportProgress(string.Format("上传会员POS储值卡付款流水{0}.耗时：{1}ms", res.Success ? "成功！" : "失败！", _sw.ElapsedMilliseconds.ToString()));
                    paras.Clear();
                    paras.Add(new SqlParameter("@com_table", _tableName));
                    paras.Add(new SqlParameter("@end_timestamp", endTimestamp));
                    paras.Add(new SqlParameter("@end_cm_com_no", -1));
                    paras.Add(new SqlParameter("@update_date", DateTime.Now));
                    //上传成功，记录本次上传的最大timestamp
                    if (res.Success)
                    {
                        // Records the batch maximum for t_rm_card_paylist, inserting the endpoint
                        // row the first time.
                        this._dbHelper.ExecuteNonQuery(@"IF NOT EXISTS(SELECT 1 FROM t_transfer_endpoint WHERE com_table = @com_table) 
                    BEGIN INSERT INTO dbo.t_transfer_endpoint(com_table, end_timestamp, end_cm_com_no, update_date) VALUES(@com_table, @end_timestamp, @end_cm_com_no, @update_date) END ELSE 
                    BEGIN UPDATE dbo.t_transfer_endpoint SET end_timestamp = @end_timestamp, update_date = @update_date WHERE com_table = @com_table END",
                        CommandType.Text, paras.ToArray());
                    }
                    _sw.Stop();
                    //写日志
                    WriteTransLog(
                        new DataTransLogDTO
                        {
                            Dir = TransDirection.Upload,
                            DisplayName = "会员POS储值卡付款流水",
                            TableName = _tableName,
                            ElapsedTime = (decimal)_sw.ElapsedMilliseconds,
                            RowCount = dt.Rows.Count,
                            Success = res.Success,
                            TransTime = DateTime.Now
                        });
                    if (!res.Success)
                    {
                        return;
                    }


                }

            }
            catch (Exception ex)
            {
                // Logs the message only. The next call restarts from the last saved endpoint.
                Logger.Error("上传会员POS储值卡付款流水异常:" + ex.Message);

            }
        }
        /// <summary>
        /// 会员流水表
        /// </summary>
        public void UploadVipFlow()
        {
            try
            {
                // Points movements are tracked under the t_rm_vipflow key.
                this._tableName = "t_rm_vipflow";
                List<SqlParameter> paras = new List<SqlParameter>();
                //获取上次的TIMESTAMP
                ReportProgress(string.Format("获取需要上传的会员POS积分流水开始"));
                // The last confirmed row version for points movements, or null when none was ever
                // saved.
                object dbTimestamp = this._dbHelper.ExecuteQueryAsSingle("SELECT end_timestamp FROM t_transfer_endpoint WHERE com_table=@com_table", CommandType.Text, new SqlParameter[] { new SqlParameter("@com_table", _tableName) });
                byte[] endTimestamp = new byte[8];
                if (dbTimestamp != null)
                {
                    //如果数据库有记录则从数据库获取
                    endTimestamp = (byte[])dbTimestamp;
                }
                while (true)
                {
                    paras.Clear();
                    paras.Add(new SqlParameter("@timestamp", endTimestamp));


                    // Uses the same unfiltered, ordered paging as UploadCardPayList, applied to
                    // the points movement table.
                    DataTable dt = this._dbHelper.ExecuteQueryAsDataTable(@"SELECT top 500 * FROM t_rm_vipflow WHERE  timestamp >@timestamp ORDER BY TIMESTAMP"
, CommandType.Text, paras.ToArray());

                    //没有数据上传，退出
                    if (dt == null || dt.Rows.Count <= 0)
                    {
                        //没有数据上传，退出
                        ReportProgress(string.Format("没有要上传的会员POS积分流水"));
                        return;
                    }
                    byte[] rowTimestamp = new byte[6];
                    List<JALVINO.SH.Service.DTO.VipFlowDTO> list = new List<JALVINO.SH.Service.DTO.VipFlowDTO>();
                    //扩充实体模型，开始wrap数据
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        JALVINO.SH.Service.DTO.VipFlowDTO li = new JALVINO.SH.Service.DTO.VipFlowDTO();
                        // Column names are read with the mixed casing shown, and each maps to a
                        // DTO member of the same spelling.
                        li.Flow_id = dt.Rows[i]["Flow_id"] == DBNull.Value ? 0 : Convert.ToInt32(dt.Rows[i]["Flow_id"]);
                        li.flow_no = dt.Rows[i]["flow_no"].ToString();
                        li.branch_no = dt.Rows[i]["branch_no"].ToString();
                        li.card_id = dt.Rows[i]["card_id"].ToString();
                        li.Pos_flow = dt.Rows[i]["Pos_flow"].ToString();
                        li.Item_no = dt.Rows[i]["Item_no"].ToString();
                        // Quantity and the three amount columns are decimals that default to 0 on
                        // null.
                        li.Item_qty = dt.Rows[i]["Item_qty"] == DBNull.Value ? 0 : Convert.ToDecimal(dt.Rows[i]["Item_qty"]);
                        li.Vip_acc = dt.Rows[i]["Vip_acc"] == DBNull.Value ? 0 : Convert.ToDecimal(dt.Rows[i]["Vip_acc"]);
                        li.Vip_amt = dt.Rows[i]["Vip_amt"] == DBNull.Value ? 0 : Convert.ToDecimal(dt.Rows[i]["Vip_amt"]);
                        li.Residual_amt = dt.Rows[i]["Residual_amt"] == DBNull.Value ? 0 : Convert.ToDecimal(dt.Rows[i]["Residual_amt"]);
                        li.Type_id = dt.Rows[i]["Type_id"].ToString();
                        li.Db_no = dt.Rows[i]["Db_no"].ToString();
                        // oper_date stays null when the column is null.
                        li.oper_date = dt.Rows[i]["oper_date"] == DBNull.Value ? (DateTime?)null : (DateTime?)Convert.ToDateTime(dt.Rows[i]["oper_date"]);
                        li.oper_id = dt.Rows[i]["oper_id"].ToString();
                        li.Record_mark = dt.Rows[i]["Record_mark"].ToString();
                        li.Com_flag = dt.Rows[i]["Com_flag"].ToString();
                        // The last row of the ordered batch sets the bound for the next pass and
                        // the value saved on success.
                        rowTimestamp = (byte[])dt.Rows[i]["timestamp"];
                        endTimestamp = rowTimestamp;
                        list.Add(li);
                    }
                    ReportProgress(string.Format("获取需要上传的会员POS积分流水结束"));

                    //执行上传
                    this._sw.Restart();
                    ReportProgress(string.Format("开始上传..."));
                    // Posts the points movements. A failed response leaves the saved endpoint
                    // unchanged.
                    DataTransResponseDTO res = HttpDownloader.PostData<EVMETOR.SH.Trans.Contracts.DTO.Trans.DataTransResponseDTO>("/DataTrans/UploadVipFlow", list, 100000);
                    ReportProgress(string.Format("上传会员POS积分流水{0}.耗时：{1}ms", res.Success ? "成功！" : "失败！", _sw.ElapsedMilliseconds.ToString()));
                    paras.Clear();
                    paras.Add(new SqlParameter("@com_table", _tableName));
                    paras.Add(new SqlParameter("@end_timestamp", endTimestamp));
                    paras.Add(new SqlParameter("@end_cm_com_no", -1));
                    paras.Add(new SqlParameter("@update_date", DateTime.Now));
                    //上传成功，记录本次上传的最大timestamp
                    if (res.Success)
                    {
                        // Saves the batch maximum under t_rm_vipflow.
                        this._dbHelper.ExecuteNonQuery(@"IF NOT EXISTS(SELECT 1 FROM t_transfer_endpoint WHERE com_table = @com_table) 
                    BEGIN INSERT INTO dbo.t_transfer_endpoint(com_table, end_timestamp, end_cm_com_no, update_date) VALUES(@com_table, @end_timestamp, @end_cm_com_no, @update_date) END ELSE 
                    BEGIN UPDATE dbo.t_transfer_endpoint SET end_timestamp = @end_timestamp, update_date = @update_date WHERE com_table = @com_table END",
                        CommandType.Text, paras.ToArray());
                    }
                    _sw.Stop();
                    //写日志
                    WriteTransLog(
                        new DataTransLogDTO
                        {
                            Dir = TransDirection.Upload,
                            DisplayName = "会员POS积分流水",
                            TableName = _tableName,
                            ElapsedTime = (decimal)_sw.ElapsedMilliseconds,
                            RowCount = dt.Rows.Count,
                            Success = res.Success,
                            TransTime = DateTime.Now
                        });
                    if (!res.Success)
                    {
                        return;
                    }


                }

            }
            catch (Exception ex)
            {
                // Ends the cycle for this table and logs only the exception message.
                Logger.Error("上传会员POS积分流水异常:" + ex.Message);

            }
        }
    }
}
