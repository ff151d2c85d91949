using System.Data;

namespace PubConsole
{
   /// <summary>
    /// 类型维护
    /// </summary>
    public class BDItemClsBll
    {
        /// <summary>
        /// Category lookups; all calls go to one DAL built on the constructor's helper.
        /// </summary>
        BDItemClsDal _dal;

        public BDItemClsBll(DBHelper helper)
        {
            _dal = new BDItemClsDal(helper);
        }

        /// <summary>
        /// 根据filterValue取得商品的类别项目集
        /// </summary>
        /// <param name="filterValue"></param>
        /// <returns></returns>
        public DataTable GetClsData(string filterValue)
        {
            return _dal.GetClsData(filterValue);
        }
        /// <summary>
        /// 取得所有商品的类别项目集
        /// </summary>
        /// <returns></returns>
        public DataTable GetClsData()
        {
            return _dal.GetClsData();
        }

        /// <summary>
        /// 获取类型数据
        /// </summary>
        /// <param name="listParms"></param>
        /// <returns></returns>
        public DataTable Select(ListParams listParms)
        {
            return _dal.Select(listParms);
        }

        /// <summary>
        /// 获取类型数据
        /// </summary>
        /// <param name="listParms"></param>
        /// <returns></returns>
        public DataTable Select()
        {
            return _dal.Select();
        }
     
    }
}
