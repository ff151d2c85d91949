using System.Linq;
using System.Data;

namespace PubConsole
{
    /// <summary>
    /// Suppliers, customers and staff share this class; the flag argument picks the kind (0
    /// supplier, 1 customer, 2 staff).
    /// </summary>
    public class BDSupcustInfoBll
    {
        BDSupcustInfoDal _dal;

        public BDSupcustInfoBll(DBHelper helper)
        {
            _dal = new BDSupcustInfoDal(helper);
        }
        /// <summary>
        /// 根据供应商访问取得供应商
        /// </summary>
        /// <param name="helper"></param>
        /// <param name="supcustNo"></param>
        /// <param name="flag">
        /// 供应商类型 flag=0.供应商  flag=1.客户 flag=2.员工
        /// </param>
        /// <returns></returns>
        public DataTable Select(string supcustNo, string flag)
        {
            return _dal.Select(supcustNo, flag);
        }

        /// <summary>
        /// 获取供应商的订单标志
        /// </summary>
        /// <param name="supcustNo"></param>
        /// <returns></returns>
        public bool IsOrderFlag(string supcustNo)
        {
            string orderFlag = _dal.GetOrderFlag(supcustNo);
            // Null, empty or "0" mean no order flag; any other stored value counts as set.
            if (string.IsNullOrEmpty(orderFlag) || orderFlag == "0")
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// 获取供应商的期初余额
        /// </summary>
        /// <returns></returns>
        public decimal GetRcAmt(string supcustNo)
        {
            // The stored balance is negated here, so callers get the opposite sign of the DAL
            // value, e.g. a stored 150.00 returns -150.00.
            return -_dal.GetRcAmt(supcustNo);
        }

        /// <summary>
        /// 取得上次仍欠金额
        /// </summary>
        /// <returns></returns>
        public decimal GetLastNoPayAmt(string supcustNo, string sheetNo)
        {
            return _dal.GetLastNoPayAmt(supcustNo, sheetNo);
        }

        /// <summary>
        /// 取得供应商累计仍欠的金额（产生该款项的单据生成日期<本年度开始日期）
        /// </summary>
        /// <param name="helper"></param>
        /// <param name="supcustNo"></param>
        /// <returns></returns>
        public decimal GetSumNoPayAmt(string supcustNo)
        {
            return _dal.GetSumNoPayAmt(supcustNo);
        }

        /// <summary>
        /// 根据供应商类型查询
        /// </summary>
        /// <param name="flag">供应商类型 flag=0.供应商  flag=1.客户 flag=2.员工</param>
        /// <returns></returns>
        public DataTable Select(string flag)
        {
            return _dal.Select(flag);
        }

        /// <summary>
        /// 获取供应商的字段
        /// </summary>
        /// <returns></returns>
        public object GetSupcustInfoByName(string supcustNo, string fieldName)
        {
            // fieldName is passed on as a column name and must exist in the supplier table.
            return _dal.GetSupcustInfoByName(supcustNo, fieldName);
        }

        /// <summary>
        /// 获取供应商
        /// </summary>        
        /// <returns></returns>
        public DataTable Select()
        {
            return _dal.Select();
        }

        /// <summary>
        /// 获取供应商
        /// </summary>
        /// <param name="listParms"></param>
        /// <returns></returns>
        public DataTable Select(ListParams listParms)
        {
            return _dal.Select(listParms);
        }

        /// <summary>
        /// 获取供应商消息
        /// </summary>
        /// <param name="listParms"></param>
        /// <returns></returns>
        public DataTable SelectData(ListParams listParms)
        {
            return _dal.SelectData(listParms);
        }

        /// <summary>
        /// 获取数据集（按查询条件，交易类型）
        /// </summary>
        /// <param name="listParms">参数对象</param>
        /// <param name="tradeType">交易类型</param>
        /// <returns></returns>
        public DataTable Select(ListParams listParms, string tradeType)
        {
            return _dal.Select(listParms, tradeType);
        }
    }
}
