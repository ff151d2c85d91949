/*
 * Business-layer access to operator records, implementing IBaseBll. Most methods forward to
 * SYSOperatorDal, turning affected-row counts into bools. GetDataGrant turns granted codes into a
 * quoted comma list. ModifyOperPwd checks branch access and the old password before writing the
 * new one. GetOperatorInfo queries by oper_id and maps the first row through DataRowToIEntity.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;

namespace PubConsole
{
    public class SYSOperatorBll : IBaseBll
    {
        /// <summary>
        /// Built once per instance from the constructor's DBHelper.
        /// </summary>
        SYSOperatorDal _dal;

        public SYSOperatorBll(DBHelper helper)
        {
            _dal = new SYSOperatorDal(helper);
        }

        public bool Exists(string oper_id)
        {
            // Looks up by id alone, alongside the IEntity overload the interface requires.
            return _dal.Exists(oper_id);
        }

        public bool Exists(IEntity entity)
        {
            return _dal.Exists(entity);
        }

        public bool Insert(IEntity entity)
        {
            return _dal.Insert(entity) > 0;
        }

        public bool Update(IEntity entity)
        {
            return _dal.Update(entity) > 0;
        }

        public bool Delete(IEntity entity)
        {
            return _dal.Delete(entity) > 0;
        }

        public DataTable Select(ListParams listParms)
        {
            return _dal.Select(listParms);
        }

        public DataTable Select()
        {
            return _dal.Select();
        }

        public DataTable GetOperInfo(string oper_id)
        {
            return _dal.GetOperInfo(oper_id);
        }

        /// <summary>
        /// 获取可以在本机操作的操作员信息
        /// </summary>
        /// <param name="branch_no"></param>
        /// <param name="oper_id"></param>
        public DataTable GetOperInfo(string branch_no, string oper_id)
        {
            // ModifyOperPwd calls this overload and treats an empty or null result as no right to
            // act at that branch.
            return _dal.GetOperInfo(branch_no, oper_id);
        }

        /// <summary>
        /// 检查当前门店是否属于操作员控制的门店
        /// </summary>
        /// <param name="branch_clsno">操作员可控制的门店范围</param>
        /// <param name="branch_no">当前门店</param>
        /// <returns>True属于范围</returns>
        public bool CheckBranch(string branch_clsno, string branch_no)
        {
            return _dal.CheckBranch(branch_clsno, branch_no);
        }

        /// <summary>
        /// 获取门店操作员的门店授权信息
        /// </summary>
        /// <param name="oper_id">操作员ID</param>
        /// <param name="grant_type">授权类型 0-门店 1-供应商 2-门店供应商</param>
        /// <returns></returns>
        public string GetDataGrant(string oper_id, string grant_type)
        {
            // Builds a quoted, comma-separated list from the first column of each row, so rows
            // "A01 ", "" and "B02" give "'A01','B02'". An empty string comes back when the table
            // is null or empty, when every value is blank, or when the id matches the check below.
            string result = "";

            //门店操作员不做门店数据过滤
            if (oper_id == "1001")
            {
                // For this id the method returns an empty string before any query is run.
                return result;
            }

            DataTable dt = _dal.GetDataGrant(oper_id, grant_type);
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    if (!string.IsNullOrEmpty(dt.Rows[i][0].ToString().Trim()))
                    {
                        result = result + "'" + dt.Rows[i][0].ToString().Trim() + "',";
                    }
                }

                if (!string.IsNullOrEmpty(result))
                {
                    // Removes the comma left after the last value.
                    result = result.TrimEnd(',');
                }
            }
            return result;
        }

        public bool UpdateLastTime(string oper_id)
        {
            // True only when the DAL reports at least one updated row.
            return _dal.UpdateLastTime(oper_id) > 0;
        }

        /// <summary>
        /// 取指定操作员的菜单权限
        /// </summary>
        public DataTable GetMenuData(string oper_id)
        {
            return _dal.GetMenuData(oper_id);
        }

        /// <summary>
        /// 查询可用现金柜台
        /// </summary>
        /// <returns></returns>
        public DataTable GetCash(string branchNo)
        {
            return _dal.GetCash(branchNo);
        }

        /// <summary>
        /// 查询可用现金柜台
        /// </summary>
        /// <param name="oper_id"></param>
        public DataTable GetCash(string branchNo, string oper_id)
        {
            return _dal.GetCash(branchNo, oper_id);
        }

        /// <summary>
        /// 修改操作员密码
        /// </summary>
        /// <param name="branchNo">登录站点</param>
        /// <param name="oper_id">操作员ID</param>
        /// <param name="oPwd">原密码</param>
        /// <param name="nPwd">新密码</param>
        /// <returns>0执行成功</returns>
        ///          -1原密码输入不正确
        ///          -2无权更新此站点密码
        public int ModifyOperPwd(string branchNo, string oper_id, string oPwd, string nPwd)
        {
            //判断是否可以在本站点操作
            DataTable dt = GetOperInfo(branchNo, oper_id);

            // Return codes: -2 when GetOperInfo finds no row for this branch and operator; -1 when
            // the old password does not match; 0 when SetOperPwd updates at least one row; 1 when
            // it updates none or throws, the exception being swallowed. The branch check runs
            // first, so a wrong branch gives -2 even if the password is also wrong.
            if (dt == null || dt.Rows.Count == 0)
            {
                return -2;
            }

            // Only the stored value is trimmed at the end, and the comparison is exact and
            // case-sensitive. A stored "abc  " matches "abc" but not "abc ".
            string pw = SISString.TryStr(dt.Rows[0]["oper_pw"]).TrimEnd();
            if (oPwd != pw)
            {
                return -1;
            }

            try
            {
                if (_dal.SetOperPwd(oper_id, nPwd) > 0)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
            catch
            {
                return 1;
            }
        }

        /// <summary>
        /// 获取操作员当日充值金额
        /// </summary>
        /// <param name="operID"></param>
        /// <returns></returns>
        public decimal GetOperTodayRecharged(string operID)
        {
            // Returns SYSOperatorDal's decimal as is.
            return _dal.GetOperTodayRecharged(operID);
        }

        /// <summary>
        /// 根据操作员获取操作员信息
        /// </summary>
        public t_sys_operator GetOperatorInfo(string operID)
        {
            // With no matching row the caller gets this empty t_sys_operator, never null. Several
            // matches use only the first row.
            t_sys_operator ret = new t_sys_operator();

            ListParams lp = new ListParams();
            lp.Add("oper_id", ComparOperators.Equal, ParamDataType.String, operID);

            DataTable dt = _dal.Select(lp);
            if (dt != null && dt.Rows.Count > 0)
            {
                // DataRowToIEntity here always builds a t_sys_operator, so the as cast does not
                // produce null.
                ret = this.DataRowToIEntity(dt.Rows[0]) as t_sys_operator;
            }

            return ret;
        }

        #region IBaseBll 成员

        public IEntity DataRowToIEntity(DataRow row)
        {
            // Reads nineteen named columns, so the row must come from a table that has all of
            // them, or the indexer throws. output_rate, limit_discount and save_discount go
            // through TryDec; the others, oper_pw included, are kept as strings.
            t_sys_operator model = new t_sys_operator();

            {
                model.oper_id = SISString.TryStr(row["oper_id"]);
                model.oper_name = SISString.TryStr(row["oper_name"]);
                model.oper_pw = SISString.TryStr(row["oper_pw"]);
                model.oper_status = SISString.TryStr(row["oper_status"]);
                model.oper_type = SISString.TryStr(row["oper_type"]);
                model.output_rate = SISString.TryDec(row["output_rate"]);
                model.branch_no = SISString.TryStr(row["branch_no"]);
                model.data_grant = SISString.TryStr(row["data_grant"]);
                model.confirm_pw = SISString.TryStr(row["confirm_pw"]);
                model.cash_grant = SISString.TryStr(row["cash_grant"]);
                model.limit_discount = SISString.TryDec(row["limit_discount"]);
                model.save_discount = SISString.TryDec(row["save_discount"]);
                model.contral_center = SISString.TryStr(row["contral_center"]);
                model.price_grant = SISString.TryStr(row["price_grant"]);
                model.group_id = SISString.TryStr(row["group_id"]);
                model.oper_flag = SISString.TryStr(row["oper_flag"]);
                model.charge = SISString.TryStr(row["charge"]);
                model.area_manager = SISString.TryStr(row["area_manager"]);
                model.grant_type = SISString.TryStr(row["grant_type"]);
            }

            return model;
        }

        public SqlParameter[] GetModelParamete(IEntity entity)
        {
            // Both parameter builders return null rather than an empty array, so a caller must
            // handle null.
            return null;
        }

        public SqlParameter[] GetRowParamete(DataRow row)
        {
            return null;
        }
        #endregion
    }
}
