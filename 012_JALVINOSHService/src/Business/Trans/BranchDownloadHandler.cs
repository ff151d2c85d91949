/*
 * Marks each downloaded branch by its relation to this store before the list is saved. The store's
 * own branch number comes from configuration once the system is initialized, and from the download
 * parameter before that.
 */
using EVMETOR.Core.Data;
using EVMETOR.Core.Data.Flying;
using EVMETOR.SH.Trans.Contracts.DTO.Trans;
using EVMETOREngine = JALVINO.SH.Service.EVMETOREngine;
using System;
using System.Collections.Generic;

namespace JALVINO.SH.Service.Business.Trans
{
    public class BranchDownloadHandler : DownloadHandler, ICustomDownloadHandler
    {
        public int HandleData(DownloadParameter downloadParameter, DownloadResponseDTO responseDTO)
        {
            string branchNo = EVMETOREngine.Instance.Config.SystemInitilized ? EVMETOREngine.Instance.Config.BranchNo : downloadParameter.BranchNo;
            List<Branch> branchList = responseDTO.GetResponseData<List<Branch>>();
            foreach (var branchItem in branchList)
            {
                // A 4-character number is a branch: "1" when it equals this store's number,
                // otherwise "0". Numbers shorter than 4 characters keep the property value they
                // were sent with.
                if (branchItem.branch_no.Trim().Length == 4)
                {
                    branchItem.property = branchItem.branch_no.Trim().Equals(branchNo) ? "1" : "0";
                }
                
                if (branchItem.branch_no.Trim().Length > 4)
                {
                    // A longer number is "2" when it begins with this store's number, so with
                    // branch 0001 the number 000101 gets "2" and 000201 gets "3".
                    branchItem.property = (branchItem.branch_no.Trim().StartsWith(branchNo)) ? "2" : "3";
                }
            }
            return base.SaveToDatabase<Branch>(downloadParameter, responseDTO, branchList);
        }
    }    
}
