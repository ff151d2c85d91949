/*
 * Business-layer pass-through to PubDal for system variables, item units, default branch and POS
 * records, column checks and variable descriptions. The constructor creates one PubDal from the
 * given DBHelper. Each method forwards its arguments and returns PubDal's result unchanged. The
 * exception is GetMachinePosId, which reduces the returned table to one trimmed string.
 */
using System;
using System.Data;
using System.Windows.Forms;

namespace PubConsole
{
    public class PubBll
    {
        /// <summary>
        /// Created once in the constructor, so every call on this instance goes through the same
        /// PubDal and the same DBHelper.
        /// </summary>
        PubDal _dal;

        public PubBll(DBHelper helper)
        {
            _dal = new PubDal(helper);
        }

        /// <summary>
        /// The SQL text is handed to PubDal as given; nothing here checks or alters it.
        /// </summary>
        public DataTable GetSystemData(string sql)
        {
            return _dal.GetSystemData(sql);
        }

        public bool deleteSystem()
        {
            return _dal.deleteSystem();
        }

        /// <summary>
        /// 根据机器IP获取POSID
        /// </summary>
        /// <param name="machineIp"></param>
        /// <returns></returns>
        public string GetMachinePosId(string machineIp)
        {
            string posid = string.Empty;
            DataTable dt = _dal.GetMachinePosId(machineIp);
            // No rows give an empty string. With several rows only the first row's posid is used,
            // and a table without a posid column makes the indexer throw.
            if (dt.Rows.Count > 0)
            {
                posid = SISString.TryStr(dt.Rows[0]["posid"]).Trim();
            }
            return posid;
        }

        public bool SaveSystemData(DataTable dt)
        {
            return _dal.SaveSystemData(dt);
        }

        public bool SaveItem_Unit(DataTable dt)
        {
            return _dal.SaveItem_Unit(dt);
        }

        public bool deleteItemUnit()
        {
            return _dal.deleteItemUnit();
        }

        public DataTable GetDefaultBranch(string branchNo)
        {
            return _dal.GetDefaultBranch(branchNo);
        }

        public DataTable GetDefaultPOS(string posId)
        {
            return _dal.GetDefaultPOS(posId);
        }

        public bool ExistsColumns(string table, string column)
        {
            return _dal.ExistsColumns(table, column);
        }

        /// <summary>
        /// 获取变量值
        /// </summary>
        /// <returns></returns>
        public string GetWorkingFlag(string var_id)
        {
            return _dal.GetWorkingFlag(var_id);
        }

        /// <summary>
        /// 修改变量，返回事务执行对象
        /// </summary>
        /// <returns></returns>
        public IDbTransaction SetWorkingFlag(string var_id, DBHelper helper)
        {
            // Uses the helper passed here, not the one given to the constructor. PubDal's
            // IDbTransaction is returned without commit or rollback, leaving that to the caller.
            return _dal.SetWorkingFlag(var_id, helper);
        }

        /// <summary>
        /// 保存tys变量描述
        /// </summary>
        public void SaveSystemDescription(DataTable dt)
        {
            _dal.SaveSystemDescription(dt);
        }

        public DataTable GetSysDescription(string parentname, string type_no)
        {
            return _dal.GetSysDescription(parentname, type_no);
        }

        public bool DelSysDescription(string parentname, string type_no)
        {
            return _dal.DelSysDescription(parentname, type_no);
        }
        /// <summary>
        /// 保存后调用存储更新变量
        /// </summary>
        public void RunProcedureupdateTysVarDescription(string type_No, string parentName)
        {
            _dal.RunProcedureupdateTysVarDescription(type_No, parentName);
        }
    }
}
