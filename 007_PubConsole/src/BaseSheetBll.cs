/*
 * Abstract base for sheet (document) business logic. It forwards querying, inserting, updating,
 * deleting, voiding and approving a sheet to one shared BaseSheetDal. That DAL starts out null and
 * is reached through CommDal, so a subclass or caller must assign CommDal before calling any other
 * member. GetEntity also needs the DAL to implement IBaseDal and the subclass to implement
 * IBaseBll. GetSheetNo alone works from a DBHelper passed in per call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace PubConsole
{
    public abstract class BaseSheetBll
    {

        /// <summary>
        /// Stays null until assigned through CommDal, and every member except GetSheetNo
        /// dereferences it, so using the class before assignment throws NullReferenceException.
        /// </summary>
        BaseSheetDal _CommBaseDal = null;
        public BaseSheetDal CommDal
        {
            get { return _CommBaseDal; }
            set { _CommBaseDal = value; }
        }

        /// <summary>
        /// 获取单据数据
        /// </summary>
        /// <param name="objWhere">查询条件参数</param>
        /// <returns></returns>
        public virtual DataTable GetData(SheetQueryParamsEntity objWhere)
        {
            return _CommBaseDal.GetData(objWhere);
        }

        /// <summary>
        /// 通过单据编号获取单据数据集
        /// </summary>
        /// <param name="sheetNo">单据编号</param>
        /// <returns></returns>
        public virtual DataTable GetDataBySheetNo(string sheetNo)
        {
            return _CommBaseDal.GetDetailsBySheetNo(sheetNo);
        }

        /// <summary>
        /// 通过单据编号取得明细的实体
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        public virtual IEntity GetEntity(string sheetNo)
        {
            ListParams lp = new ListParams();
            lp.Add("sheet_no", ComparOperators.Equal, ParamDataType.String, sheetNo);
            // Both casts need the assigned DAL to implement IBaseDal and the concrete subclass to
            // implement IBaseBll, otherwise InvalidCastException is thrown; the filter matches
            // sheet_no by equality.
            DataTable dt = ((IBaseDal)CommDal).Select(lp);
            if (dt.Rows.Count > 0)
            {
                // Only the first matching row is converted; with no rows the method returns null,
                // so callers must check for it.
                return ((IBaseBll)this).DataRowToIEntity(dt.Rows[0]);
            }
            return null;
        }

        #region Sheet Run

        /// <summary>
        /// 插入单据
        /// </summary>
        /// <param name="masterEntity">主表对象</param>
        /// <param name="detailEntityCollection">从表对象集合</param>
        public virtual void InsertSheet(IEntity masterEntity,
            List<IEntity> detailEntityCollection)
        {
            // Virtual so a subclass can validate or adjust before delegating; the base version
            // passes the master entity and its detail list straight to the DAL.
            CommDal.InsertSheet(masterEntity, detailEntityCollection);
        }

        /// <summary>
        /// 修改单据
        /// </summary>
        /// <param name="masterEntity">主表对象</param>
        /// <param name="detailEntityCollection">从表对象集合</param>  
        public virtual void UpdateSheet(IEntity masterEntity,
            List<IEntity> detailEntityCollection)
        {
            CommDal.UpdateSheet(masterEntity, detailEntityCollection);
        }

        /// <summary>
        /// 删除单据
        /// </summary>
        /// <param name="masterEntity">主表对象</param>
        /// <returns></returns>
        public virtual bool DeleteSheet(IEntity entity)
        {
            return CommDal.DeleteSheet(entity);
        }

        /// <summary>
        /// 作废单据
        /// </summary>
        /// <param name="masterEntity">主表对象</param>
        /// <returns></returns>
        public virtual bool EndSheet(IEntity entity)
        {
            return CommDal.EndSheet(entity);
        }

        /// <summary>
        /// 审核
        /// </summary>
        /// <param name="masterEntity"></param>
        /// <returns></returns>
        public virtual bool Approve(IEntity entity)
        { 
            return CommDal.Approve(entity);
        }

        /// <summary>
        /// 判断是否审核
        /// </summary>
        /// <param name="masterEntity"></param>
        /// <returns></returns>
        public virtual bool IsApprove(IEntity entity)
        {
           return CommDal.IsApprove(entity);
        }

      

        /// <summary>
        /// 单据编号
        /// </summary>
        /// <param name="helper">数据库连接对象</param>
        /// <param name="masterEntity">单据实体</param>
        /// <returns></returns>
        public virtual string GetSheetNo(DBHelper helper, string sheetFlag, string masterTableName, string branchNo)
        {
            // A fresh GCommonBll is built on the supplied helper for each call, so numbering uses
            // that connection rather than CommDal.
            GCommonBll gBll = new GCommonBll(helper);
            return gBll.GetSheetNo(sheetFlag, masterTableName, branchNo);
        }

        #endregion
    }
}
