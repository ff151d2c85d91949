/*
 * Business-layer pass-through to RecoDal for recommendation data: unrelated and hot items, item
 * lookups, daily summary procedures and their job, sales-record queries and QR code storage. The
 * constructor builds one RecoDal from the given DBHelper. Every method forwards its arguments
 * unchanged and returns RecoDal's result. Out parameters such as errMsg and ret are filled by
 * RecoDal, not here.
 */
using PubConsole.Reco;
using System.Collections.Generic;
using System.Data;

namespace PubConsole
{
    public class RecoBll
    {
        /// <summary>
        /// Shared by all calls on this instance, so they all use the DBHelper given to the
        /// constructor.
        /// </summary>
        RecoDal _dal;

        public RecoBll(DBHelper helper)
        {
            _dal = new RecoDal(helper);
        }

        /// <summary>
        /// 获取无关联商品
        /// </summary>
        public DataTable GetNotRecoItem(SheetQueryParamsEntity objWhere)
        {
            return _dal.GetNotRecoItem(objWhere);
        }

        public DataTable GetRecoHotItem(SheetQueryParamsEntity objWhere)
        {
            return _dal.GetRecoHotItem(objWhere);
        }
         /// <summary>
        /// 取消不关联
        /// </summary>
        public bool DeleteNotRecoItem(string item_no, out string errMsg)
        {
            // Both the bool and errMsg come straight from RecoDal, so their meaning on failure is
            // set there.
            return _dal.DeleteNotRecoItem(item_no, out errMsg);
        }

        /// <summary>
        /// 获取商品信息
        /// </summary>
        public DataTable GetItemInfo(string item_no, string statusSql)
        {
            // statusSql is passed through as text; nothing here builds or validates it.
            return _dal.GetItemInfo(item_no,statusSql);
        }

        public bool SaveLikeExtItem(List<t_rm_like_ext> iList, out string errMsg)
        {
            // The list reference is handed over as is, with no filtering or empty-list check here;
            // the same holds for SaveRecoHotItem.
            return _dal.SaveLikeExtItem(iList, out errMsg);
        }
        /// <summary>
        /// 保存热销商品
        /// </summary>
        public bool SaveRecoHotItem(List<t_rm_item_hot> iList, out string errMsg)
        {
            return _dal.SaveRecoHotItem(iList, out errMsg);
        }

        /// <summary>
        /// 获取前台业务时间，如果设置了24小时则不处理
        /// </summary>
        public string GetFlowDateTime(string com_no)
        {
            // No processing here; the string and its format are whatever RecoDal returns.
            return _dal.GetFlowDateTime(com_no);
        }

        /// <summary>
        /// 执行存储过程，生成数据
        /// </summary>
        public void RecoItemDaySum()
        {
            // Returns nothing, so a failure can reach the caller only as an exception from
            // RecoDal.
            _dal.RecoItemDaySum();
        }
        /// <summary>
        /// 执行存储过程，生成数据
        /// </summary>
        public void RecoVipDaySum()
        {
            // Same as RecoItemDaySum: exceptions are the only way a failure comes back.
            _dal.RecoVipDaySum();
        }

        /// <summary>
        /// 检查是否存在生成的数据
        /// </summary>
        public bool HaveRecoDaysumData(bool iDaySum, string item_com, bool vDaySum, string vip_com)
        {
            // All four arguments go through unchanged and in the same order; the bool answer is
            // RecoDal's.
            return _dal.HaveRecoDaysumData(iDaySum, item_com, vDaySum, vip_com);
        }
        /// <summary>
        /// 创建自动统计Job
        /// </summary>
        public bool CreaAutoDaysumJob(bool cFlag, string time, string jobName, out string errMsg)
        {
            // time and jobName are not parsed or checked here; errMsg and the success flag are set
            // by RecoDal.
            return _dal.CreaAutoDaysumJob(cFlag, time, jobName, out errMsg);
        }

        #region 查询关联商品、热销商品销售记录
        /// <summary>
        /// 查询关联商品
        /// </summary>
        public DataTable GetRelaItemRecord(GetRelaItemParamJson param)
        {
            // Each query in this region passes its parameter object through and returns RecoDal's
            // table as is.
            return _dal.GetRelaItemRecord(param);
        }
        /// <summary>
        /// 查询TOP关联商品
        /// </summary>
        public DataTable GetVipRelaItemRecord(GetVipRelaItemParamJson param)
        {
            return _dal.GetVipRelaItemRecord(param);
        }
        /// <summary>
        /// 查询热销商品
        /// </summary>
        public DataTable GetHotRecoItemRecord(GetHotRecoItemParamJson param)
        {
            return _dal.GetHotRecoItemRecord(param);
        }
        #endregion

        #region 二维码图片存放数据库

        /// <summary>
        /// 保存二维码图片到数据库
        /// </summary>
        /// <param name="fileName">文件路径</param>
        /// <param name="qrCode_type">类型 01：1688</param>
        /// <param name="ret"></param>
        public void SaveQRCodeToDBDemo(string fileName, string qrCode_type, out string ret)
        {
            // ret is assigned only by RecoDal; fileName and qrCode_type are not checked here.
            _dal.SaveQRCodeToDBDemo(fileName, qrCode_type, out ret);
        }

        /// <summary>
        /// 下读取二维码商品货号  供后台使用
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="qrCode_type"></param>
        /// <param name="ret"></param>
        public void DownLoadQRCodeToDBDemo(string fileName, string qrCode_type, out string ret)
        {
            _dal.DownLoadQRCodeToDBDemo(fileName, qrCode_type, out ret);
        }
        #endregion
    }
}
