/*
 * Replaces the local points rules table t_rm_vip_set with the list in a head-office response. Each
 * handler reads its typed list from the response and opens one transaction. Inside it, the handler
 * truncates the table, upserts every item and commits. Any exception rolls the whole transaction
 * back, reports through DownloadError and returns -1. The two classes differ only in the item type
 * they read, IntegralRuleCollection or VipSetParameter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EVMETOR.SH.Trans.Contracts.DTO.Trans;
using EVMETOR.Core.Data;
using EVMETOR.Core.Data.Flying;

namespace JALVINO.SH.Service.Business.Trans
{
    /// <summary>
    /// 积分规则
    /// </summary>
    public class IntegralRuleCollectionDownloadHandler : DownloadHandler, ICustomDownloadHandler
    {
        #region ICustomDownloadHandler 成员

        public int HandleData(EVMETOR.SH.Trans.Contracts.DTO.Trans.DownloadParameter downloadParameter, EVMETOR.SH.Trans.Contracts.DTO.Trans.DownloadResponseDTO responseDTO)
        {
            try
            {
                // The cast expects the response to be a DataTransResponseDTO. Any other type
                // throws inside the try and takes the rollback path.
                List<IntegralRuleCollection> dataList = responseDTO.GetResponseData<List<IntegralRuleCollection>>();
                _dbContext.Session.BeginTransaction();
                // TRUNCATE runs inside the transaction, so in SQL Server a rollback restores the
                // old rows.
                _dbContext.SqlQuery("TRUNCATE TABLE[dbo].[t_rm_vip_set]", null, CommandType.Text);
                foreach (var data in dataList)
                {
                    // Because the table was just emptied, the EXISTS test matches only an earlier
                    // item from this same list with the same vip_item_cls, branch_no and levelNo,
                    // and the later item overwrites it. Example: two items for one key with
                    // vip_amt 10 and then 20 leave a single row with 20.
                    string insertSQL =
                         @"IF NOT EXISTS( SELECT 1 FROM t_rm_vip_set WHERE vip_item_cls =@vip_item_cls and branch_no = @branch_no and levelNo = @levelNo ) 
                    BEGIN INSERT INTO dbo.t_rm_vip_set(vip_item_cls,vip_amt,vip_num,other1,num1,branch_no,levelNo) VALUES(@vip_item_cls,@vip_amt,@vip_num,@other1,@num1,@branch_no,@levelNo) END ELSE 
                    BEGIN UPDATE dbo.t_rm_vip_set SET vip_amt = @vip_amt,vip_num = @vip_num,other1 = @other1,num1 = @num1  WHERE vip_item_cls =@vip_item_cls and branch_no = @branch_no and levelNo = @levelNo END";
                    // The SQL parameters are taken from the item passed as the second argument.
                    _dbContext.SqlQuery(insertSQL, data, CommandType.Text);
                    
                }
                _dbContext.Session.CommitTransaction();
                // Returns the number of items received, which can exceed the rows stored when keys
                // repeat.
                return dataList.Count;
                
            }
            catch (Exception ex)
            {
                // Undoes the truncate and every upsert made in this call.
                _dbContext.Session.RollbackTransaction();
                DownloadError(ex.Message, downloadParameter, ex);
                return -1;
            }
        }

        #endregion
    }
    /// <summary>
    /// 积分规则
    /// </summary>
    public class VipSetParameterDownloadHandler : DownloadHandler, ICustomDownloadHandler
    {
        #region ICustomDownloadHandler 成员

        public int HandleData(EVMETOR.SH.Trans.Contracts.DTO.Trans.DownloadParameter downloadParameter, EVMETOR.SH.Trans.Contracts.DTO.Trans.DownloadResponseDTO responseDTO)
        {
            try
            {
                List<VipSetParameter> dataList = responseDTO.GetResponseData<List<VipSetParameter>>();
                _dbContext.Session.BeginTransaction();
                // This is the same truncate-and-reload over the same table as the handler above,
                // with VipSetParameter items.
                _dbContext.SqlQuery("TRUNCATE TABLE[dbo].[t_rm_vip_set]", null, CommandType.Text);
                foreach (var data in dataList)
                {
                    string insertSQL =
                         @"IF NOT EXISTS( SELECT 1 FROM t_rm_vip_set WHERE vip_item_cls =@vip_item_cls and branch_no = @branch_no and levelNo = @levelNo ) 
                    BEGIN INSERT INTO dbo.t_rm_vip_set(vip_item_cls,vip_amt,vip_num,other1,num1,branch_no,levelNo) VALUES(@vip_item_cls,@vip_amt,@vip_num,@other1,@num1,@branch_no,@levelNo) END ELSE 
                    BEGIN UPDATE dbo.t_rm_vip_set SET vip_amt = @vip_amt,vip_num = @vip_num,other1 = @other1,num1 = @num1  WHERE vip_item_cls =@vip_item_cls and branch_no = @branch_no and levelNo = @levelNo END";
                    _dbContext.SqlQuery(insertSQL, data, CommandType.Text);

                }
                _dbContext.Session.CommitTransaction();
                // Returns the item count on success, while the catch returns -1.
                return dataList.Count;

            }
            catch (Exception ex)
            {
                _dbContext.Session.RollbackTransaction();
                DownloadError(ex.Message, downloadParameter, ex);
                return -1;
            }
        }

        #endregion
    }
}
