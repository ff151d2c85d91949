/*
 * Converts DataTables that the caller has already loaded into values and model lists: a setting
 * value looked up by key, member rebate settings (t_rm_vip_set) and points price rows
 * (t_pc_price_flow). Each method treats a null table as empty and returns an empty string or an
 * empty list. Cell values are converted with the SIString helpers.
 */
using JALVINO.NorraNix.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
namespace JALVINO.NorraNix
{
    public class AccBll
    {
        public AccDal _dal = new AccDal();
        #region 通用方法

        /// <summary>
        /// 获取SystemVaule
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string GetSystemVaule(string key, DataTable dt)
        {
            string re = "";

            if (dt != null)
            {
                // The key goes into a DataTable.Select filter expression, so each single quote is
                // doubled to keep the literal intact (a'b becomes 'a''b'). A null key becomes an
                // empty string. When several rows match, only the first is used.
                DataRow[] dr_collect = dt.Select("sys_var_id ='" + (key ?? "").Replace("'", "''") + "'");
                if (dr_collect.Count() > 0)
                {
                    re =SIString.TryStr(dr_collect[0]["sys_var_value"]);
                }
                else
                {
                    re = "";
                }
            }
            else
            {
                re = "";
            }
            return re;
        }
        #endregion


        /// <summary>
        /// 查询VIP卡返利设置
        /// </summary>
        /// <param name="dt"></param>
        public List<t_rm_vip_set> GetVipSet(DataTable dt)
        {
            List<t_rm_vip_set> rt_List = new List<t_rm_vip_set>();
            if (dt != null)
            {

                // Builds one model per row, in table order. Only the amount and item class columns
                // are read.
                foreach (DataRow row in dt.Rows)
                {
                    t_rm_vip_set set = new t_rm_vip_set();
                    set.vip_amt = SIString.TryDec(row["vip_amt"]);
                    set.vip_item_cls = SIString.TryStr(row["vip_item_cls"]);
                    rt_List.Add(set);
                }
            }
            return rt_List;
        }

        /// <summary>
        /// 查询催用积分价
        /// </summary>
        /// <param name="dt"></param>
        public List<t_pc_price_flow> GetPriceFlow(DataTable dt)
        {
            List<t_pc_price_flow> rt_List = new List<t_pc_price_flow>();
            if (dt != null)
            {

                foreach (DataRow row in dt.Rows)
                {
                    t_pc_price_flow set = new t_pc_price_flow();
                    set.num1 = SIString.TryDec(row["num1"]);
                    set.item_no = SIString.TryStr(row["item_no"]);
                    set.branchlist = SIString.TryStr(row["branchlist"]);
                    // TryDateTime evidently returns a nullable value here. Reading .Value on a
                    // null result throws InvalidOperationException, so every row needs a work_date
                    // that converts.
                    set.work_date = SIString.TryDateTime(row["work_date"]).Value;
                    rt_List.Add(set);
                }
            }
            return rt_List;
        }
    }
}
