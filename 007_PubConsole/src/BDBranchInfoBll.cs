using System;
using System.Data;

namespace PubConsole
{
    /// <summary>
    /// 门店信息
    /// </summary>
    public class BDBranchInfoBll
    {
        /// <summary>
        /// Each business class wraps one DAL built on the helper passed to its constructor, so all
        /// calls share that connection.
        /// </summary>
        BDBranchInfoDal _dal;

        public BDBranchInfoBll(DBHelper helper)
        {
            _dal = new BDBranchInfoDal(helper);
        }

        /// <summary>
        /// 返回门店信息
        /// </summary>
        /// <returns></returns>
        public DataTable GetBranchInfo(String branch_no)
        {
            return _dal.GetBranchInfo(branch_no);
        }
        /// <summary>
        /// 返回所有门店信息
        /// </summary>
        /// <returns></returns>
        public DataTable GetBranchInfo()
        {
            return _dal.GetBranchInfo();
        }

        /// <summary>
        /// 取得当前门店的多个上级门店
        /// </summary>
        /// <param name="banchNo"></param>
        /// <returns></returns>
        public DataTable GetCurrentBranch(string banchNo)
        {
            // Returns the parent stores of the given store as described by the summary; the
            // parameter keeps its own spelling.
            return _dal.GetCurrentBranch(banchNo);
        }

        /// <summary>
        /// 获取数据集（按查询条件）
        /// </summary>
        /// <param name="listParms">查询条件集合</param>
        /// <returns></returns>
        public DataTable Select(ListParams listParms)
        {
            return _dal.Select(listParms);
        }

        /// <summary>
        /// 查询全部
        /// </summary>
        /// <returns></returns>
        public DataTable Select()
        {
            return _dal.Select();
        }
    }
}
