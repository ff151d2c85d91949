/*
 * Computes referral commissions from one branch's member POS sales and then pushes the commission
 * rows to headquarters. Start picks a date range, deletes that range's unconfirmed results and
 * error rows, and pages through sale lines by com_no. For each line it finds the member's direct
 * and indirect referrers in the local tables, or through VipAccHandler when they are missing
 * there, plus any web-order sharer fetched over HTTP. It asks a stored procedure for the matching
 * plan and inserts one commission row per paid referrer, or an error row. Upload then sends new
 * rows in timestamp order and advances a persisted watermark.
 */
using log4net;
using Newtonsoft.Json;
using JALVINO.SH.Service.DTO;
using JALVINO.SH.Service.Entities;
using JALVINO.SH.Service.Utils;
using EVMETOR.SH.Trans.Contracts.DTO;
using EVMETOR.SH.Trans.Contracts.DTO.Rtm;
using EVMETOR.SH.Trans.Contracts.DTO.Trans;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using EVMETOR.Core.Data;
using EVMETOR.Core.Data.Flying;
using System.Data.SqlClient;
using System.Data.Common;
using EVMETOR.SH.Trans.Contracts;

namespace JALVINO.SH.Service.Business.Trans
{
    /// <summary>
    /// 零售商品会员分销提成上传
    /// </summary>
    public class VipDeductHandler : BaseTransHandler
    {        
        public VipDeductHandler()
            : base(string.Empty) 
        {           
        }

        /// <summary>
        /// 会员分销提成计算方法
        /// </summary>
        public void VipDeductUpload(string beginDate,string endDate)
        {
            // Start and Upload share one try block, so an exception escaping Start skips the
            // upload for this run. The exception is only logged and never reaches the caller.
            try
            {
                Logger.Info("测试...会员分销提成计算开始：");
                Start(beginDate, endDate);
                Upload();
                Logger.Info("测试...会员分销提成计算结束：");
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// The range defaults to the whole of yesterday. Any rerun over a range first clears that
        /// range's unconfirmed results, so calculating the same day again does not stack rows with
        /// status '0'.
        /// </summary>
        private void Start(string beginDate, string endDate)
        {
            // Used only when a plan has no indirect rate. It then becomes the direct rate, so the
            // direct referrer receives the plan's whole deduct_amt.
            int defaultRate = 1;
            decimal topNo = 0;
            int batchCount = 200;
            // If the setting row is missing, FirstOrDefault yields null and TryInt falls back to
            // 200. isnull covers a row whose value is NULL. The batch size becomes the TOP count
            // of each page.
            batchCount = SIString.TryInt(_dbContext.SqlQuery<string>("select isnull(sys_var_value, '200') from t_sys_system where sys_var_id = 'vip_deduct_batch'").FirstOrDefault(), 200);
            //是否有设置会员方案
            string sqlSel = "SELECT 1 FROM t_vip_father_card_master WHERE approve_flag = '1'";
            // Nothing is calculated unless at least one approved plan master exists. The early
            // return also skips the cleanup below.
            bool isVipDeductEnable = _dbContext.SqlQuery<int>(sqlSel).Any();
            if (!isVipDeductEnable)
            {
                return;
            }
            DateTime lastDay = DateTime.Now.AddDays(-1);
            DateTime fromDate = Utility.ToBeginDate(lastDay);
            DateTime toDate = Utility.ToEndDate(lastDay);

            // Both bounds must be non-blank to override yesterday. A bound that does not parse
            // falls back to yesterday on its own, so a bad begin date with a good end date gives
            // the range from yesterday to the end date.
            if (!string.IsNullOrWhiteSpace(beginDate) && !string.IsNullOrWhiteSpace(endDate))
            {
                fromDate = Utility.ToBeginDate(SIString.TryDateTime(beginDate, lastDay));
                toDate = Utility.ToEndDate(SIString.TryDateTime(endDate, lastDay));
            }
            // The branch number is compared with left(branch_no,4) in every query, so sub-branches
            // sharing the first four characters are handled together.
            string branchNo = EVMETOREngine.Instance.Config.BranchNo;
            topNo = 0;
            // One sheet number is drawn per run, and every commission row inserted in this run
            // carries it as deduct_no.
            string deductNo = GetSheetNo("FD", branchNo);


            // Deletes commission rows in the range whose Fa_status is neither '1' nor '2'. When
            // any are found, it also moves vip_deduct_verify_date back to the day before the range
            // start if that date had already reached the range. Error rows for the range are
            // always cleared, so only the latest run's failures remain.
            sqlSel = @"if exists(select top 1 1 from t_vip_fathercard_deduct_flow where flow_date between @adt_from and @adt_to and left(branch_no,4) = @branch_no and Fa_status not in ('1', '2'))
                begin
                    delete t_vip_fathercard_deduct_flow where flow_date between @adt_from and @adt_to and left(branch_no,4) = @branch_no and Fa_status not in ('1', '2')
                    UPDATE dbo.t_sys_system SET sys_var_value =  CONVERT(VARCHAR(10),DATEADD(d,-1,@adt_from),120)  WHERE sys_var_id = 'vip_deduct_verify_date' AND sys_var_value >= CONVERT(VARCHAR(10),@adt_from,120)
                end
                delete t_vip_fathercard_deduct_error where flow_date between @adt_from and @adt_to and left(branch_no,4) = @branch_no
                ";

            this._dbHelper.ExecuteNonQuery(
                       sqlSel
                       , CommandType.Text,
                       new[] {
                            new SqlParameter("@adt_from",fromDate){ SqlDbType = SqlDbType.DateTime},
                            new SqlParameter("@adt_to",toDate){ SqlDbType = SqlDbType.DateTime},
                            new SqlParameter("@branch_no",branchNo){ SqlDbType = SqlDbType.VarChar,  Size = 4}
                       });

            // Keyset paging: each pass reads sale lines with com_no above topNo in ascending
            // order. The loop ends only when a page comes back empty, so every path through the
            // body must raise topNo.
            while (true)
            {
                // For refund lines (sell_way 'B') money and quantity are negated, and oper_date is
                // taken from the sale named by voucher_no when one exists. wxsf_order holds the 24
                // characters after the 4-character web-order prefix of other_memo, and is empty
                // otherwise. Sales whose flow already has a row with Fa_status '1' or '2' are excluded.
                // topNo is formatted straight into the SQL.
                sqlSel = string.Format(@"SELECT TOP {0} d.com_no,  (case when p.sell_way = 'B' then isnull((select top 1 oper_date from t_rm_saleflow where flow_no = m.voucher_no),m.oper_date) else m.oper_date end) as oper_date,
									m.oper_date AS flow_date,
                                    m.vip_no,m.branch_no,m.flow_no,RTRIM(d.item_no) AS item_no, 
                                    (case when p.sell_way = 'B' then -1*d.sale_money else d.sale_money end) as sale_money,
                                    (case when p.sell_way = 'B' then -1*d.sale_qnty else d.sale_qnty end) as sale_qnty,
                                    wxsf_order = case when m.other_memo like '微订单:%'  then substring(m.other_memo,5,24) else '' END,
									m.other_memo
							from t_rm_posflow m 
								 INNER JOIN t_rm_possale d ON m.pos_no = d.pos_no
								 LEFT OUTER JOIN t_rm_pospay p ON m.pos_no = p.pos_no AND p.flow_id = 1
                            where ( m.oper_date between @adt_from and @adt_to)
                                   and ( left(m.branch_no,4) = @branch_no ) and isnull(m.vip_no,'') <> ''
                                    and  d.sale_money <> 0
                                    and not exists(select 1 from t_vip_fathercard_deduct_flow rt 
                                        where rt.flow_no = m.flow_no and oper_date between @adt_from and @adt_to
                                            and left(branch_no,4) = @branch_no and Fa_status in ('1', '2') )
                                    AND d.com_no > {1}
                            order by d.com_no asc ", batchCount,topNo);

                List<VipSaleFlowDTO> listSales = _dbContext.SqlQuery<VipSaleFlowDTO>(
                        sqlSel
                        , CommandType.Text,
                        new[] {
                            new FakeMsSqlParameter("@adt_from",fromDate){ SqlDbType = SqlDbType.DateTime},
                            new FakeMsSqlParameter("@adt_to",toDate){ SqlDbType = SqlDbType.DateTime},
                            new FakeMsSqlParameter("@branch_no",branchNo){ SqlDbType = SqlDbType.VarChar,  Size = 4}
                        }).ToList();

                // An empty page means every line above topNo has been processed.
                if (listSales.Count <= 0)
                {
                    break;
                }


                // Only lines with a web-order number trigger the HTTP lookup. Numbers are trimmed
                // and de-duplicated, so one request covers the whole page.
                List<string> sheetNos = listSales.Where(r => !string.IsNullOrWhiteSpace(r.wxsf_order)).Select(r => r.wxsf_order.Trim()).Distinct().ToList();
                // Web-order lines whose sharers could not be fetched; each is recorded in the
                // error table and left unpaid rather than paid to its referrers.
                List<VipSaleFlowDTO> unfetchedSales = new List<VipSaleFlowDTO>();
                if (sheetNos.Count > 0)
                {
                    //获取微信推荐人
                    List<WXOrderShareCard> wxSheet = GetWXOrderShareCard(sheetNos);
                    if (wxSheet == null)
                    {
                        unfetchedSales = listSales.Where(t => !string.IsNullOrWhiteSpace(t.wxsf_order)).ToList();
                        unfetchedSales.ForEach(t => SaveDeductErrorDB(t.branch_no, t.com_no, t.flow_no, t.flow_date, "获取微订单推荐人失败"));
                    }
                    if (wxSheet != null && wxSheet.Count > 0)
                    {
                        // A line gets the sharer whose sheet_no and trimmed item_no match it.
                        // Lines with no match get an empty string, which later routes them to the
                        // referrer branch.
                        listSales.Where(t => !string.IsNullOrWhiteSpace(t.wxsf_order)).ToList().ForEach(t =>
                        {
                            var shareCard = wxSheet.FirstOrDefault(r => r.sheet_no == t.wxsf_order && r.item_no.Trim() == t.item_no.Trim());
                            t.share_cardid = shareCard == null ? "" : shareCard.share_cardid;
                        });
                    }
                }


                // Every distinct member on the page is resolved in one call. Each result carries
                // the direct referrer (recommendId) and that referrer's own referrer
                // (superRecommendId).
                List<string> vipNos = listSales.Select(r => r.vip_no).Distinct().ToList();
                List<VipFatherDTO> vipInfos = GetVipFatherList(vipNos);
                List<VipSaleFlowDTO> sales = listSales.Where(r => !string.IsNullOrWhiteSpace(r.share_cardid)).ToList();

                // When no member on the page has referrer data and no line has a sharer, nothing
                // can be paid. The page is skipped after moving topNo forward, and no other error
                // rows are written for it.
                if ((vipInfos == null || vipInfos.Count == 0) && sales.Count == 0)
                {
                    topNo = listSales.Max(r => r.com_no);
                    continue;
                }

                foreach (var sale in listSales.Except(unfetchedSales))
                {
                    VipDeductCalculateDTO dto = new VipDeductCalculateDTO();
                    dto.oper_date = sale.oper_date;
                    dto.flow_date = sale.flow_date;
                    dto.item_no = sale.item_no;
                    dto.sale_amt = sale.sale_money;
                    dto.sale_qty = sale.sale_qnty;
                    dto.card_id = sale.vip_no;

                    // Card numbers are matched with an exact, case-sensitive Equals on vip_no.
                    var vip = vipInfos.Where(r => r.cardNo.Equals(dto.card_id)).FirstOrDefault();
                    // A line is unpayable without member data, or when the member has no direct
                    // referrer and the line has no sharer. It is recorded in the error table and
                    // the loop moves on.
                    if (vip == null || (string.IsNullOrWhiteSpace(vip.recommendId) && string.IsNullOrWhiteSpace(sale.share_cardid)))
                    {                        
                        SaveDeductErrorDB(sale.branch_no, sale.com_no, sale.flow_no, sale.flow_date, "没有会员信息或没有父级和微信推荐人信息");
                        continue;
                    }
                    dto.card_type = vip.levelNo;
                    dto.father_card = vip.recommendId;
                    dto.father_card2 = vip.superRecommendId;
                    dto.share_cardid = sale.share_cardid;



                    // Failures come back as success == false with the exception message. A null
                    // data with success means the procedure returned no plan row for this line.
                    CodeResponseDTO<VipDeductPlanDTO> result = DeductCalculate(dto);
                    if (result.success == false)
                    {
                        SaveDeductErrorDB(sale.branch_no, sale.com_no, sale.flow_no, sale.flow_date, result.message);
                        continue;
                    }
                    if (result.data == null)
                    {
                        SaveDeductErrorDB(sale.branch_no, sale.com_no, sale.flow_no, sale.flow_date, "没有符合条件的方案");
                        continue;
                    }
                    try
                    {
                        VipDeductPlanDTO plan = result.data;
                        // Example: a plan with deduct_amt 10, deduct_rate1 0.3 and deduct_rate2
                        // null or 0 has deduct_rate1 forced to 1. The direct referrer is then paid
                        // 10 × 1 = 10, and no indirect row is written because the indirect rate is
                        // zero.
                        if (Math.Abs(plan.deduct_rate2.GetValueOrDefault()) == 0)
                        {
                            plan.deduct_rate1 = defaultRate;
                        }

                        // A single entity is filled once and then reused. Each save below
                        // overwrites father_card, deduct_rate2, deduct_amt and memo before
                        // inserting, so one sale line can yield two rows that differ only in those
                        // fields.
                        t_vip_fathercard_deduct_flow flow = new t_vip_fathercard_deduct_flow();


                        flow.plan_no = plan.plan_no;
                        flow.deduct_amt = plan.deduct_amt;
                        flow.deduct_type = plan.deduct_type;
                        flow.push_way = plan.push_way;
                        flow.deduct_rate2 = plan.deduct_rate2;

                        flow.card_id = dto.card_id;
                        flow.deduct_no = deductNo;
                        flow.flow_no = sale.flow_no;
                        flow.branch_no = sale.branch_no;
                        flow.oper_date = sale.oper_date;
                        flow.flow_date = sale.flow_date;
                        flow.item_no = sale.item_no;
                        flow.sale_qty = dto.sale_qty;
                        flow.sale_amt = dto.sale_amt;
                        // New rows start at status '0'. That falls outside ('1','2'), so the
                        // cleanup at the start of a later run over the same range deletes and
                        // recalculates them.
                        flow.Fa_status = "0";
                        // Storing the source com_no ties each commission row back to the sale line
                        // that produced it.
                        flow.com_no = sale.com_no;
                        //联动提成模式金额
                        flow.deduct_rate = plan.push_amt;

                        //微信推广
                        if (!string.IsNullOrWhiteSpace(sale.share_cardid) && plan.share_flag == "1")
                        {
                            //WX 父级不一为空且推荐返还率不为0
                            if (Math.Abs(plan.deduct_rate1.GetValueOrDefault()) != 0)
                            {
                                //父级返还
                                flow.father_card = sale.share_cardid;
                                // For a sale from a shared web order with share_flag '1', only the
                                // sharer is paid, and the referrer branch is skipped entirely. The
                                // sharer gets the plan's deduct_amt unscaled, and the direct rate
                                // is stored in deduct_rate2. If the direct rate is zero, the line
                                // produces no row and no error.
                                flow.deduct_rate2 = plan.deduct_rate1;
                                flow.deduct_amt = plan.deduct_amt.GetValueOrDefault();
                                flow.memo = "微订单推荐人提成";
                                SaveDeductFlowDB(flow);
                            }
                        }
                        else
                        {
                            //父级不一为空且推荐返还率不为0
                            decimal deductRate1 = plan.deduct_rate1.GetValueOrDefault();
                            // Example: deduct_amt 10 and deduct_rate1 0.3 pay the direct referrer
                            // 3.0. A sale with a sharer but share_flag other than '1' also lands
                            // here.
                            if (!string.IsNullOrWhiteSpace(dto.father_card) && Math.Abs(deductRate1) != 0)
                            {
                                //父级返还
                                flow.father_card = dto.father_card;
                                flow.deduct_rate2 = deductRate1;
                                flow.deduct_amt = plan.deduct_amt.GetValueOrDefault() * deductRate1;
                                flow.memo = "";

                                SaveDeductFlowDB(flow);
                            }

                            //间接级不为空且间接级推荐返还率不为0
                            decimal deductRate2 = plan.deduct_rate2.GetValueOrDefault();
                            // Example: with deduct_amt 10 and deduct_rate2 0.1, the indirect
                            // referrer is paid 1.0. This check runs independently of the direct
                            // one, so a member with only an indirect referrer still produces this
                            // row.
                            if (!string.IsNullOrWhiteSpace(dto.father_card2) && Math.Abs(deductRate2) != 0)
                            {
                                //间接级返还
                                flow.father_card = dto.father_card2;
                                flow.deduct_rate2 = deductRate2;
                                flow.deduct_amt = plan.deduct_amt.GetValueOrDefault() * deductRate2;
                                flow.memo = "";

                                SaveDeductFlowDB(flow);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // The inner exception's message, when present, replaces the outer one. An
                        // insert failure for one line is recorded against that line and does not
                        // stop the batch. A row saved before the failure stays in place.
                        Logger.Error(e);
                        string errorMessage = e.Message;
                        if (e.InnerException != null)
                        {
                            errorMessage = e.InnerException.Message;
                        }
                        SaveDeductErrorDB(sale.branch_no, sale.com_no, sale.flow_no, sale.flow_date, errorMessage);
                        continue;
                    }
                }

                // Moving past the page's highest com_no means lines that failed in this run are
                // not retried until the range is recalculated.
                topNo = listSales.Max(r => r.com_no);

            }

        }



        /// <summary>
        /// 查VIP_NO的信息
        /// </summary>
        /// <returns></returns>
        private List<VipFatherDTO> GetVipFatherList(List<string> vipNos)
        {
            List<VipFatherDTO> retList = new List<VipFatherDTO>();
            // The left join on a.father_no supplies the second level in the same query. Members
            // without a grandparent get a null superRecommendId.
            string sqlSel = @"SELECT a.card_no as cardNo,a.level_no levelNo,a.father_no as recommendId,b.father_no as superRecommendId FROM dbo.t_vip_father_card_info a 
                        LEFT OUTER JOIN t_vip_father_card_info b on a.father_no = b.card_no 
                        WHERE a.card_no IN({0})";

            List<FakeParameter> vipParams = new List<FakeParameter>();
            List<string> vipParamNames = new List<string>();
            // One numbered parameter per card number keeps the values out of the SQL text. A list
            // of 3 produces IN(@vip_no0,@vip_no1,@vip_no2).
            for (int index = 0; index < vipNos.Count; index++)
            {
                string paramName = "@vip_no" + index;
                vipParamNames.Add(paramName);
                vipParams.Add(new FakeMsSqlParameter(paramName, vipNos[index]) { SqlDbType = SqlDbType.VarChar });
            }

            // With no card numbers the clause becomes IN(NULL), which matches no rows, so the
            // query stays valid and returns an empty list.
            sqlSel = string.Format(sqlSel, vipParamNames.Count > 0 ? string.Join(",", vipParamNames) : "NULL");
            retList = _dbContext.SqlQuery<VipFatherDTO>(sqlSel, fakeParams: vipParams.ToArray()).ToList();


            //先查VIP表
            List<string> notFindVipNos = vipNos.Except(retList.Select(r => r.cardNo)).ToList();

            // Cards absent from t_vip_father_card_info are looked up through VipAccHandler
            // instead, and those results are appended to retList.
            if (notFindVipNos.Count > 0)
            {
                //再查缓存表
                VipAccHandler handler = EVMETOREngine.Instance.Container.Get<VipAccHandler>();
                List<VipFatherDTO> tmpVipInfos = handler.GetVipFatherList(notFindVipNos);
                if (tmpVipInfos != null && tmpVipInfos.Count > 0)
                {
                    // notFindVipNos is reused to hold the fallback results' direct referrers,
                    // skipping null ones. They are looked up in a second call so each found member
                    // can be given its referrer's referrer.
                    notFindVipNos = tmpVipInfos.Where((r => (r.recommendId != null))).Select(r => r.recommendId).ToList();

                    List<VipFatherDTO> notFindVipFather = notFindVipNos.Any() ?  handler.GetVipFatherList(notFindVipNos) : new List<VipFatherDTO>();

                    notFindVipFather = notFindVipFather ?? new List<VipFatherDTO>();

                    if (notFindVipFather.Any())
                    {
                        foreach (var item in tmpVipInfos)
                        {
                            if (!string.IsNullOrWhiteSpace(item.recommendId))
                            {
                                // superRecommendId is set only when the referrer appears in the
                                // second lookup, and stays null otherwise. Members without a
                                // recommendId are left as returned.
                                item.superRecommendId = notFindVipFather.Where(r => (r.cardNo == item.recommendId)).Select(r => r.recommendId).FirstOrDefault();
                            }
                        }
                    }

                    //合并逻辑
                    retList.AddRange(tmpVipInfos);
                }
            }

            return retList;
        }


        /// <summary>
        /// 获取微信推荐人
        /// </summary>
        /// <returns></returns>
        private List<WXOrderShareCard> GetWXOrderShareCard(List<string> sheetNos)
        {
            List<WXOrderShareCard> retList = null;
            try
            {
                // The request body is the list of order numbers.
                DataTransResponseDTO response = HttpDownloader.PostData<DataTransResponseDTO>("/DataTrans/GetWXOrderShareCard", sheetNos, 100000);

                if (response != null && response.Success)
                {
                    retList = response.GetResponseData<List<WXOrderShareCard>>() ?? new List<WXOrderShareCard>();
                }
            }
            catch (Exception e)
            {
                // A failed request is logged. It and a refused answer both return null, which the
                // caller tells apart from an answer with no sharers and keeps the lines unpaid.
                Logger.Error("分店获取微订单推荐人失败", e);
            }

            return retList;
        }

		/// <summary>
        /// 会员分销提成计数据上传
        /// </summary>
        public void Upload()
		{
			// Also used as the com_table key in t_transfer_endpoint, where the last uploaded
			// TIME_STAMP is kept.
			string tableName = "t_vip_fathercard_deduct_flow";
			try
			{
				//获取上次上传的时间
				object obj = _dbHelper.ExecuteQueryAsSingle(string.Format("SELECT end_timestamp FROM t_transfer_endpoint WHERE com_table='{0}'", tableName), CommandType.Text);
				byte[] timestamp = new byte[8];
				if (obj != null)
				{
					// With no endpoint row, the freshly allocated 8-byte array is used as the
					// starting point.
					timestamp = (byte[])obj;
				}
				// Returns the highest com_no among the next 500 rows after the watermark, ordered
				// by TIME_STAMP. A result of 0 means no newer rows exist and ends the loop.
				string selSql = @"SELECT ISNULL(MAX(com_no),0) FROM dbo.t_vip_fathercard_deduct_flow WHERE com_no IN (SELECT top 500 com_no FROM t_vip_fathercard_deduct_flow WHERE TIME_STAMP >@timestamp ORDER BY TIME_STAMP )";
				List<SqlParameter> parameters = new List<SqlParameter>();
                while (true)
                {
                    decimal comNo = _dbContext.SqlQuery<decimal>(selSql, fakeParams: new FakeMsSqlParameter("@timestamp", timestamp)).FirstOrDefault();
                    if (comNo == 0)
                    {
                        break;
                    }

                    // Takes every row after the watermark with com_no up to that maximum. This can
                    // be more than 500 rows when com_no order differs from TIME_STAMP order.
                    string strSql = @"SELECT flow_id,father_card,card_id,deduct_no,flow_no,branch_no,oper_date,item_no,sale_qty,sale_amt,deduct_rate,deduct_amt,push_way,plan_no,deduct_type,
                                Fa_status,fa_date,fa_flow_no,deduct_rate2,memo,com_no,flow_date,calculate_date,TIME_STAMP 
                         FROM t_vip_fathercard_deduct_flow WHERE TIME_STAMP >@timestamp and com_no <= @com_no ORDER BY TIME_STAMP";
                    List<t_vip_fathercard_deduct_flow> list = _dbContext.SqlQuery<t_vip_fathercard_deduct_flow>(strSql, fakeParams: new[] {
						new FakeMsSqlParameter("@timestamp", timestamp),
                        new FakeMsSqlParameter("@com_no", comNo)
					}).ToList();
                    if (list == null || list.Count <= 0)
                    {
                        break;
                    }

                    byte[] batchTimestamp = new byte[6];
					// The in-memory watermark moves to the last row's TIME_STAMP whether or not
					// the post succeeds. A failed batch ends the run, so the stored endpoint stays
					// before it and the next run sends it again.
					batchTimestamp = list.LastOrDefault().TIME_STAMP;
					timestamp = batchTimestamp;

					DataTransResponseDTO response = HttpDownloader.PostData<DataTransResponseDTO>("/DataTrans/UploadVipDeductFlow", list, 100000);
					Logger.Info(string.Format("上传会员分销提成总数据{0}", response.Success ? "成功！" : "失败！"));
					if (response.Success)
					{
						parameters.Clear();
						parameters.Add(new SqlParameter("@com_table", tableName));
						parameters.Add(new SqlParameter("@end_timestamp", batchTimestamp));
						parameters.Add(new SqlParameter("@end_cm_com_no", -1));
						parameters.Add(new SqlParameter("@update_date", DateTime.Now));
						// Upsert of the endpoint row. On update only end_timestamp and update_date
						// change, and end_cm_com_no is written only when the row is first created.
						_dbHelper.ExecuteNonQuery(@"IF NOT EXISTS(SELECT 1 FROM t_transfer_endpoint WHERE com_table = @com_table) 
                                    BEGIN INSERT INTO dbo.t_transfer_endpoint(com_table, end_timestamp, end_cm_com_no, update_date) VALUES(@com_table, @end_timestamp, @end_cm_com_no, @update_date) END ELSE 
                                    BEGIN UPDATE dbo.t_transfer_endpoint SET end_timestamp = @end_timestamp, update_date = @update_date WHERE com_table = @com_table END", CommandType.Text, parameters.ToArray());
					}
					WriteTransLog(new DataTransLogDTO()
					{
						Dir=EVMETOR.SH.Trans.Contracts.DTO.TransDirection.UPLOAD,
						DisplayName = "会员分销提成流水",
						TableName = tableName,
						ElapsedTime = (decimal)ExecuteTime,
						RowCount = list.Count,
						Success = response.Success,
						TransTime = DateTime.Now
					});
					if (!response.Success)
					{
						return;
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Error("会员分销提成流水上传失败", ex);
			}
		}


		/// <summary>
		///  获取单号
		/// </summary>
		/// <param name="sheetType"></param>
		/// <param name="branchNo"></param>
		/// <returns></returns>
		private string GetSheetNo(string sheetType, string branchNo)
		{
			// Calls pr_getsheetno with a 2-character sheet type and the 4-character branch, and
			// reads the generated number back from the @v_no output parameter.
			var sheetIdParam = new SqlParameter("@sheet_id", sheetType) { SqlDbType = SqlDbType.VarChar, Size = 2 };
			var branchParam = new SqlParameter("@branch_no", branchNo) { SqlDbType = SqlDbType.VarChar, Size = 4 };
			var sheetNoParam = new SqlParameter("@v_no", "") { SqlDbType = SqlDbType.VarChar, Size = 30, Direction = ParameterDirection.Output };
			_dbHelper.ExecuteNonQuery("exec pr_getsheetno @sheet_id, @branch_no, @v_no output", CommandType.Text, new[] { sheetIdParam, branchParam, sheetNoParam });
			return sheetNoParam.Value.ToString();
		}

        /// <summary>
        /// 计算会员提成方案
        /// </summary>
        public CodeResponseDTO<VipDeductPlanDTO> DeductCalculate(VipDeductCalculateDTO dto)
        {
            CodeResponseDTO<VipDeductPlanDTO> retInfo = new CodeResponseDTO<VipDeductPlanDTO>();
            try
            {
                // The procedure receives the sale line together with the member's level, both
                // referrers and the sharer. Its first result row, if any, is mapped to the plan.
                string strSql = @"exec pr_sq_vip_deduct_calculate @oper_date,@item_no,@sale_money,@sale_qnty,
                        @card_id,@card_type,@father_card,@father_card2,@share_cardid";
                retInfo.data = _dbContext.SqlQuery<VipDeductPlanDTO>(strSql, fakeParams: new[] {
                    new FakeMsSqlParameter("@oper_date",dto.oper_date){SqlDbType=SqlDbType.DateTime},
                    new FakeMsSqlParameter("@item_no",dto.item_no){SqlDbType=SqlDbType.VarChar,Size=20},
                    new FakeMsSqlParameter("@sale_money",dto.sale_amt){SqlDbType=SqlDbType.Decimal},
                    new FakeMsSqlParameter("@sale_qnty",dto.sale_qty){SqlDbType=SqlDbType.Decimal},
                    new FakeMsSqlParameter("@card_id",dto.card_id){SqlDbType=SqlDbType.VarChar,Size=20},
                    new FakeMsSqlParameter("@card_type",dto.card_type){SqlDbType=SqlDbType.VarChar,Size=255},
                    new FakeMsSqlParameter("@father_card",dto.father_card){SqlDbType=SqlDbType.VarChar,Size=20},
                    new FakeMsSqlParameter("@father_card2",dto.father_card2){SqlDbType=SqlDbType.VarChar,Size=20},
                    new FakeMsSqlParameter("@share_cardid",dto.share_cardid){SqlDbType=SqlDbType.VarChar,Size=20},
                }).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // The inner exception's message, when present, is set after the outer one, so
                // callers see success false with the inner message.
                retInfo.SetError(ex.Message);
                if (ex.InnerException != null)
                {
                    retInfo.SetError(ex.InnerException.Message);
                }
            }
            return retInfo;
        }

        /// <summary>
        /// 保存明细
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        private void SaveDeductFlowDB(t_vip_fathercard_deduct_flow entity)
        {
            // Inserts one commission row. Nullable amounts and rates are stored as 0 when null,
            // and flow_id, calculate_date and TIME_STAMP are left to the database.
            string strSql = @"insert into t_vip_fathercard_deduct_flow(father_card,card_id,deduct_no,flow_no,branch_no,oper_date,item_no,sale_qty,
				    sale_amt,deduct_amt,push_way,deduct_rate,plan_no,deduct_type,Fa_status, deduct_rate2,memo,com_no,flow_date)
                values(@father_card,@card_id,@deduct_no,@flow_no,@branch_no,@oper_date,@item_no,@sale_qty,
				    @sale_amt,@deduct_amt,@push_way,@deduct_rate,@plan_no,@deduct_type,@Fa_status, @deduct_rate2,@memo,@com_no,@flow_date)";

            this._dbHelper.ExecuteNonQuery(strSql, CommandType.Text, new[] {
                    new SqlParameter("@father_card",entity.father_card){SqlDbType=SqlDbType.VarChar,Size=20},
                    new SqlParameter("@card_id",entity.card_id){SqlDbType=SqlDbType.VarChar,Size=20},
                    new SqlParameter("@deduct_no",entity.deduct_no){SqlDbType=SqlDbType.VarChar,Size=18},
                    new SqlParameter("@flow_no",entity.flow_no){SqlDbType=SqlDbType.VarChar,Size=18},
                    new SqlParameter("@branch_no",entity.branch_no){SqlDbType=SqlDbType.VarChar,Size=6},
                    new SqlParameter("@oper_date",entity.oper_date){SqlDbType=SqlDbType.DateTime},
                    new SqlParameter("@item_no",entity.item_no){SqlDbType=SqlDbType.VarChar,Size=20},
                    new SqlParameter("@sale_qty",entity.sale_qty.GetValueOrDefault()){SqlDbType=SqlDbType.Decimal},
                    new SqlParameter("@sale_amt",entity.sale_amt.GetValueOrDefault()){SqlDbType=SqlDbType.Decimal},
                    new SqlParameter("@deduct_amt",entity.deduct_amt.GetValueOrDefault()){SqlDbType=SqlDbType.Decimal},
                    new SqlParameter("@push_way",entity.push_way){SqlDbType=SqlDbType.VarChar,Size=1},
                    new SqlParameter("@deduct_rate",entity.deduct_rate.GetValueOrDefault()){SqlDbType=SqlDbType.Decimal},
                    new SqlParameter("@plan_no",entity.plan_no){SqlDbType=SqlDbType.VarChar,Size=20},
                    new SqlParameter("@deduct_type",entity.deduct_type){SqlDbType=SqlDbType.VarChar,Size=1},
                    new SqlParameter("@Fa_status",entity.Fa_status){SqlDbType=SqlDbType.VarChar,Size=1},
                    new SqlParameter("@deduct_rate2",entity.deduct_rate2.GetValueOrDefault()){SqlDbType=SqlDbType.Decimal},
                    new SqlParameter("@memo",entity.memo){SqlDbType=SqlDbType.VarChar,Size=100},
                    new SqlParameter("@com_no",entity.com_no){ SqlDbType=SqlDbType.Decimal},
                    new SqlParameter("@flow_date",entity.flow_date){ SqlDbType=SqlDbType.DateTime},

                });

        }

        /// <summary>
        /// 保存错误明细
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        private void SaveDeductErrorDB(string branch_no, decimal com_no, string flow_no, DateTime flow_date, string err_info)
        {
            string strSql = @"insert into t_vip_fathercard_deduct_error(branch_no,com_no,flow_no,flow_date,err_info)
                values(@branch_no,@com_no,@flow_no,@flow_date,@err_info)";


            // The message passes through SIString.GetString with 8000, the same size the @err_info
            // parameter declares.
            err_info = SIString.GetString(err_info,8000);

            this._dbHelper.ExecuteNonQuery(strSql, CommandType.Text, new[] {
                    new SqlParameter("@branch_no",branch_no){SqlDbType=SqlDbType.VarChar,Size=6},
                    new SqlParameter("@com_no",com_no){ SqlDbType=SqlDbType.Decimal},
                    new SqlParameter("@flow_no",flow_no){SqlDbType=SqlDbType.VarChar,Size=20},
                    new SqlParameter("@flow_date",flow_date){ SqlDbType=SqlDbType.DateTime},
                    new SqlParameter("@err_info",err_info){SqlDbType=SqlDbType.VarChar,Size=8000},
                });

        }
    }
}
