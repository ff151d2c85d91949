/*
 * Exposes report queries by forwarding each call to a RptQueryDal created from the same DBHelper.
 * Most methods take a SheetQueryParamsEntity for filters and a PagingDataModel for paging and
 * return the DAL's DataTable unchanged. GetPlanRule and GetBranchInfo take no paging model. The
 * constructor is where the DAL is bound, so it must run before any query.
 */
using System.Data;

namespace PubConsole
{
    public class RptQueryBll
    {
        /// <summary>
        /// Set only in the constructor; every query method goes through it.
        /// </summary>
        private RptQueryDal _rptQueryDal;
        /// <summary>
        /// The initializer creates a DBHelper, but the only constructor then replaces it with the
        /// passed helper, so the stored helper is always the caller's.
        /// </summary>
        private DBHelper _helper = new DBHelper();

        public RptQueryBll(DBHelper helper)
        {
            _helper = helper;
            // Built from the same helper stored in _helper, so both fields refer to one database
            // helper.
            _rptQueryDal = new RptQueryDal(helper);
        }


        public DataTable GetRtmGiftCertList(SheetQueryParamsEntity model, PagingDataModel dataModel)
        {
            return _rptQueryDal.GetRtmGiftCertList(model, dataModel);
        }


        /// <summary>
        /// 获取小票开具查询
        /// </summary>
        public DataTable GetRtmInvoiceQuery(SheetQueryParamsEntity model, PagingDataModel dataModel)
        {
            // Unlike InvoiceBll.GetRtmInvoiceQuery, which takes separate strings and paging
            // numbers, this version receives the filters and paging bundled in the two model
            // objects.
            return _rptQueryDal.GetRtmInvoiceQuery(model, dataModel);
        }

        public DataTable GetRtmPromoteHistoryQuery(SheetQueryParamsEntity model, PagingDataModel dataModel)
        {
            return _rptQueryDal.GetRtmPromoteHistoryQuery(model, dataModel);
        }

        public DataTable GetRtmPromExpire(SheetQueryParamsEntity model, PagingDataModel dataModel)
        {
            return _rptQueryDal.GetRtmPromExpire(model, dataModel);
        }

        public DataTable GetRtmPromOperLog(SheetQueryParamsEntity model, PagingDataModel dataModel)
        {
            return _rptQueryDal.GetRtmPromOperLog(model, dataModel);
        }

        /// <summary>
        /// Takes no filters or paging, so the result depends only on the DAL query.
        /// </summary>
        public DataTable GetPlanRule()
        {
            return _rptQueryDal.GetPlanRule();
        }

        public DataTable GetRtmPromStopLog(SheetQueryParamsEntity model, PagingDataModel dataModel)
        {
            return _rptQueryDal.GetRtmPromStopLog(model, dataModel);
        }

        public DataTable GetRtmPromSaleFlowQuery(SheetQueryParamsEntity model, PagingDataModel dataModel)
        {
            return _rptQueryDal.GetRtmPromSaleFlowQuery(model, dataModel);
        }
        public DataTable GetRtmPromItemSum(SheetQueryParamsEntity model, PagingDataModel dataModel)
        {
            return _rptQueryDal.GetRtmPromItemSum(model, dataModel);
        }
        public DataTable GetRtmPromPlanItemSum(SheetQueryParamsEntity model, PagingDataModel dataModel)
        {
            return _rptQueryDal.GetRtmPromPlanItemSum(model, dataModel);
        }
        public DataTable GetRtmPromClsSum(SheetQueryParamsEntity model, PagingDataModel dataModel)
        {
            return _rptQueryDal.GetRtmPromClsSum(model, dataModel);
        }
        public DataTable GetRtmPromPPSum(SheetQueryParamsEntity model, PagingDataModel dataModel)
        {
            return _rptQueryDal.GetRtmPromPPSum(model, dataModel);
        }
        public DataTable GetRtmPromSum(SheetQueryParamsEntity model, PagingDataModel dataModel)
        {
            return _rptQueryDal.GetRtmPromSum(model, dataModel);
        }
        public DataTable GetRtmPromSpecSum(SheetQueryParamsEntity model, PagingDataModel dataModel)
        {
            return _rptQueryDal.GetRtmPromSpecSum(model, dataModel);
        }
        public DataTable GetRtmPromSendGift(SheetQueryParamsEntity model, PagingDataModel dataModel)
        {
            return _rptQueryDal.GetRtmPromSendGift(model, dataModel);
        }
        public DataTable GetRtmPromDMSum(SheetQueryParamsEntity model, PagingDataModel dataModel)
        {
            return _rptQueryDal.GetRtmPromDMSum(model, dataModel);
        }
        /// <summary>
        /// trade_type is forwarded unchanged as the only filter.
        /// </summary>
        public DataTable GetBranchInfo(string trade_type)
        {
            return _rptQueryDal.GetBranchInfo(trade_type);
        }


        /// <summary>
        /// The parameter type is written fully qualified but is the same SheetQueryParamsEntity
        /// used by the other methods in this namespace.
        /// </summary>
        public DataTable GetRtmRecoItemQuery(PubConsole.SheetQueryParamsEntity model, PagingDataModel dataModel)
        {
            return _rptQueryDal.GetRtmRecoItemQuery(model, dataModel);
        }
    }
}
