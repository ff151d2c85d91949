using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace PubConsole
{
    /// <summary>
    /// 促销报表查询: 按查询条件(日期, 门店, 方案, 商品)拼接参数化条件, 经 GCommonDal.GetPagingData 分页返回
    /// </summary>
    public class RptQueryDal
    {
        private DBHelper _helper;
        private GCommonDal _commonDal;

        public RptQueryDal(DBHelper helper)
        {
            _helper = helper;
            _commonDal = new GCommonDal(helper);
        }

        #region 条件
        private string Cond(SheetQueryParamsEntity model, List<SqlParameter> parms, string dateCol, string branchCol, string planCol, string itemCol)
        {
            string where = " where 1=1";
            if (dateCol != null && !string.IsNullOrEmpty(model.BeginDate))
            {
                where += " and " + dateCol + " >= @begin_date";
                parms.Add(new SqlParameter("@begin_date", SISString.TryDateTime(model.BeginDate).Value.Date));
            }
            if (dateCol != null && !string.IsNullOrEmpty(model.EndDate))
            {
                where += " and " + dateCol + " < @end_date";
                parms.Add(new SqlParameter("@end_date", SISString.TryDateTime(model.EndDate).Value.Date.AddDays(1)));
            }
            if (branchCol != null && !string.IsNullOrEmpty(model.BranchNo))
            {
                where += " and " + branchCol + " like @branch_no";
                parms.Add(new SqlParameter("@branch_no", model.BranchNo + "%"));
            }
            if (planCol != null && !string.IsNullOrEmpty(model.PlanNo))
            {
                where += " and " + planCol + " like @plan_no";
                parms.Add(new SqlParameter("@plan_no", "%" + model.PlanNo + "%"));
            }
            if (itemCol != null && !string.IsNullOrEmpty(model.ItemNo))
            {
                where += " and " + itemCol + " like @item_no";
                parms.Add(new SqlParameter("@item_no", model.ItemNo + "%"));
            }
            return where;
        }

        private DataTable Query(PagingDataModel dataModel, string sql, List<SqlParameter> parms, string defaultOrder)
        {
            if (string.IsNullOrWhiteSpace(dataModel.OrderStr))
                dataModel.OrderStr = defaultOrder;
            return _commonDal.GetPagingData(dataModel, sql, parms.ToArray());
        }
        #endregion

        #region 基础
        /// <summary>
        /// 门店(按经营类型)
        /// </summary>
        public DataTable GetBranchInfo(string trade_type)
        {
            return _helper.GetData("select branch_no, branch_name from t_bd_branch_info where trade_type = @trade_type order by branch_no",
                new SqlParameter("@trade_type", trade_type));
        }

        /// <summary>
        /// 促销规则
        /// </summary>
        public DataTable GetPlanRule()
        {
            return _helper.GetData("select rule_no, range_flag, rule_describe, rule_condition, rule_result, plu_flag from t_pub_plan_rule order by rule_no");
        }
        #endregion

        #region 方案
        /// <summary>
        /// 促销方案历史 (已审核方案)
        /// </summary>
        public DataTable GetRtmPromoteHistoryQuery(SheetQueryParamsEntity model, PagingDataModel dataModel)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            string sql = "select m.plan_no, m.plan_name, m.rule_no, r.rule_describe, m.begin_date, m.end_date, m.oper_man, m.oper_date, m.confirm_man, m.confirm_date, m.stop_man, m.stop_date, m.approve_flag from t_pub_plan_master m left join t_pub_plan_rule r on r.rule_no = m.rule_no"
                + Cond(model, parms, "m.oper_date", null, "m.plan_no", null) + " and m.approve_flag <> '0'";
            return Query(dataModel, sql, parms, "plan_no desc");
        }

        /// <summary>
        /// 过期的促销方案 (结束日期早于查询结束日期)
        /// </summary>
        public DataTable GetRtmPromExpire(SheetQueryParamsEntity model, PagingDataModel dataModel)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            string sql = "select m.plan_no, m.plan_name, m.rule_no, m.begin_date, m.end_date, m.approve_flag, m.oper_man from t_pub_plan_master m"
                + Cond(model, parms, "m.end_date", null, "m.plan_no", null) + " and m.end_date < getdate()";
            return Query(dataModel, sql, parms, "end_date desc");
        }

        /// <summary>
        /// 促销操作日志
        /// </summary>
        public DataTable GetRtmPromOperLog(SheetQueryParamsEntity model, PagingDataModel dataModel)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            string sql = "select flow_id, oper_date, oper_id, computer_name, trans_no, memo, branch_no from t_pub_prom_operator_log"
                + Cond(model, parms, "oper_date", "branch_no", null, null);
            if (!string.IsNullOrEmpty(model.OperID))
            {
                sql += " and oper_id = @oper_id";
                parms.Add(new SqlParameter("@oper_id", model.OperID));
            }
            return Query(dataModel, sql, parms, "flow_id desc");
        }

        /// <summary>
        /// 促销终止日志
        /// </summary>
        public DataTable GetRtmPromStopLog(SheetQueryParamsEntity model, PagingDataModel dataModel)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            string sql = "select l.plan_no, m.plan_name, l.row_id, l.branch_no, l.item_no, l.is_stopall, l.stop_date, l.stop_oper, l.memo from t_pub_plan_stop_log l left join t_pub_plan_master m on m.plan_no = l.plan_no"
                + Cond(model, parms, "l.stop_date", "l.branch_no", "l.plan_no", "l.item_no");
            return Query(dataModel, sql, parms, "stop_date desc");
        }
        #endregion

        #region 销售
        private const string SaleFrom = " from t_rm_saleflow s left join t_pub_plan_master m on m.plan_no = s.plan_no";

        private string SaleCond(SheetQueryParamsEntity model, List<SqlParameter> parms)
        {
            return Cond(model, parms, "s.oper_date", "s.branch_no", "s.plan_no", "s.item_no") + " and isnull(s.plan_no,'') <> ''";
        }

        /// <summary>
        /// 促销销售流水
        /// </summary>
        public DataTable GetRtmPromSaleFlowQuery(SheetQueryParamsEntity model, PagingDataModel dataModel)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            string sql = "select s.flow_no, s.branch_no, s.oper_date, s.item_no, s.item_name, s.source_price, s.sale_price, s.sale_qnty, s.sale_money, s.pref_amt, s.plan_no, m.plan_name, s.spec_flag, s.card_id, s.oper_id"
                + SaleFrom + SaleCond(model, parms);
            return Query(dataModel, sql, parms, "oper_date desc");
        }

        /// <summary>
        /// 促销商品汇总
        /// </summary>
        public DataTable GetRtmPromItemSum(SheetQueryParamsEntity model, PagingDataModel dataModel)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            string sql = "select s.item_no, max(s.item_name) as item_name, sum(s.sale_qnty) as sale_qnty, sum(s.sale_money) as sale_money, sum(s.pref_amt) as pref_amt"
                + SaleFrom + SaleCond(model, parms) + " group by s.item_no";
            return Query(dataModel, sql, parms, "item_no");
        }

        /// <summary>
        /// 促销方案商品汇总
        /// </summary>
        public DataTable GetRtmPromPlanItemSum(SheetQueryParamsEntity model, PagingDataModel dataModel)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            string sql = "select s.plan_no, max(m.plan_name) as plan_name, s.item_no, max(s.item_name) as item_name, sum(s.sale_qnty) as sale_qnty, sum(s.sale_money) as sale_money, sum(s.pref_amt) as pref_amt"
                + SaleFrom + SaleCond(model, parms) + " group by s.plan_no, s.item_no";
            return Query(dataModel, sql, parms, "plan_no, item_no");
        }

        /// <summary>
        /// 促销类别汇总
        /// </summary>
        public DataTable GetRtmPromClsSum(SheetQueryParamsEntity model, PagingDataModel dataModel)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            string sql = "select s.item_clsno, sum(s.sale_qnty) as sale_qnty, sum(s.sale_money) as sale_money, sum(s.pref_amt) as pref_amt"
                + SaleFrom + SaleCond(model, parms) + " group by s.item_clsno";
            return Query(dataModel, sql, parms, "item_clsno");
        }

        /// <summary>
        /// 促销品牌汇总
        /// </summary>
        public DataTable GetRtmPromPPSum(SheetQueryParamsEntity model, PagingDataModel dataModel)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            string sql = "select s.item_brand, sum(s.sale_qnty) as sale_qnty, sum(s.sale_money) as sale_money, sum(s.pref_amt) as pref_amt"
                + SaleFrom + SaleCond(model, parms) + " group by s.item_brand";
            return Query(dataModel, sql, parms, "item_brand");
        }

        /// <summary>
        /// 促销方案汇总
        /// </summary>
        public DataTable GetRtmPromSum(SheetQueryParamsEntity model, PagingDataModel dataModel)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            string sql = "select s.plan_no, max(m.plan_name) as plan_name, max(m.rule_no) as rule_no, count(distinct s.flow_no) as flow_count, sum(s.sale_qnty) as sale_qnty, sum(s.sale_money) as sale_money, sum(s.pref_amt) as pref_amt"
                + SaleFrom + SaleCond(model, parms) + " group by s.plan_no";
            return Query(dataModel, sql, parms, "plan_no");
        }

        /// <summary>
        /// 促销方式(特价标志)汇总
        /// </summary>
        public DataTable GetRtmPromSpecSum(SheetQueryParamsEntity model, PagingDataModel dataModel)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            string sql = "select s.spec_flag, max(f.spec_name) as spec_name, sum(s.sale_qnty) as sale_qnty, sum(s.sale_money) as sale_money, sum(s.pref_amt) as pref_amt"
                + SaleFrom + " left join t_pub_spec_flag f on f.spec_flag = s.spec_flag" + SaleCond(model, parms) + " group by s.spec_flag";
            return Query(dataModel, sql, parms, "spec_flag");
        }

        /// <summary>
        /// 促销赠品 (售价为0的促销行)
        /// </summary>
        public DataTable GetRtmPromSendGift(SheetQueryParamsEntity model, PagingDataModel dataModel)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            string sql = "select s.flow_no, s.branch_no, s.oper_date, s.plan_no, m.plan_name, s.item_no, s.item_name, s.sale_qnty, s.source_price"
                + SaleFrom + SaleCond(model, parms) + " and s.sale_price = 0";
            return Query(dataModel, sql, parms, "oper_date desc");
        }

        /// <summary>
        /// DM(海报)促销汇总
        /// </summary>
        public DataTable GetRtmPromDMSum(SheetQueryParamsEntity model, PagingDataModel dataModel)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            string sql = "select s.plan_no, max(m.plan_name) as plan_name, s.item_no, max(s.item_name) as item_name, sum(s.sale_qnty) as sale_qnty, sum(s.sale_money) as sale_money, sum(s.pref_amt) as pref_amt"
                + SaleFrom + SaleCond(model, parms) + " and m.rule_no = 'DM' group by s.plan_no, s.item_no";
            return Query(dataModel, sql, parms, "plan_no, item_no");
        }
        #endregion

        #region 礼券, 发票, 推荐
        /// <summary>
        /// 礼券清单
        /// </summary>
        public DataTable GetRtmGiftCertList(SheetQueryParamsEntity model, PagingDataModel dataModel)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            string sql = "select giftcert_no, gift_type, gift_money, status, oper_id, oper_date, begin_date, end_date, send_branch, pay_branch, pay_date, card_id, memo from t_pub_gift_certificate"
                + Cond(model, parms, "oper_date", "send_branch", null, null);
            if (!string.IsNullOrEmpty(model.GiftcertNo))
            {
                sql += " and giftcert_no like @giftcert_no";
                parms.Add(new SqlParameter("@giftcert_no", model.GiftcertNo + "%"));
            }
            if (!string.IsNullOrEmpty(model.Status))
            {
                sql += " and status = @status";
                parms.Add(new SqlParameter("@status", model.Status));
            }
            return Query(dataModel, sql, parms, "giftcert_no");
        }

        /// <summary>
        /// 开票记录
        /// </summary>
        public DataTable GetRtmInvoiceQuery(SheetQueryParamsEntity model, PagingDataModel dataModel)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            string sql = "select kpflow_no, flow_no, kptype, invoice_date, oper_no, branch_no, invoice_amt, qrcode_url from t_rm_invoice_flow"
                + Cond(model, parms, "invoice_date", "branch_no", null, null);
            if (!string.IsNullOrEmpty(model.FlowNo))
            {
                sql += " and flow_no like @flow_no";
                parms.Add(new SqlParameter("@flow_no", model.FlowNo + "%"));
            }
            return Query(dataModel, sql, parms, "invoice_date desc");
        }

        /// <summary>
        /// 推荐商品
        /// </summary>
        public DataTable GetRtmRecoItemQuery(SheetQueryParamsEntity model, PagingDataModel dataModel)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            string sql = "select h.item_no, i.item_name, h.order_no, h.memo from t_rm_item_hot h left join t_bd_item_info i on i.item_no = h.item_no"
                + Cond(model, parms, null, null, null, "h.item_no");
            return Query(dataModel, sql, parms, "order_no");
        }
        #endregion
    }
}
