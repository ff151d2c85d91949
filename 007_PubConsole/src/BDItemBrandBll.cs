/*
 * Provides brand base-data queries. Each Select overload forwards to a BDItemBrandDal built from
 * the supplied DBHelper and returns its DataTable unchanged, either filtered by ListParams or with
 * no filter.
 */
using System.Data;

namespace PubConsole
{
    public class BDItemBrandBll
    {
        BDItemBrandDal _dal;

        public BDItemBrandBll(DBHelper helper)
        {
            _dal = new BDItemBrandDal(helper);
        }
        
        /// <summary>
        /// 获取品牌基础资料
        /// </summary>
        /// <param name="listParms"></param>
        /// <returns></returns>
        public DataTable Select(ListParams listParms)
        {
            return _dal.Select(listParms);
        }

        /// <summary>
        /// 获取品牌基础资料
        /// </summary>
        /// <param name="listParms"></param>
        /// <returns></returns>
        public DataTable Select()
        {
            return _dal.Select();
        }

      
    }
}
