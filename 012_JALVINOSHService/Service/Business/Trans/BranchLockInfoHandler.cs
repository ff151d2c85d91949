/*
 * Reports this branch's licence lock (dongle) information to head office once a day
 * (BranchLockInfoJob). The information comes from the licence service; when it gives none, nothing
 * is sent. The route name is this project's own (head office's side is not part of it).
 */
using System;
using EVMETOR.SH.Trans.Contracts.DTO;
using EVMETOR.SH.Trans.Contracts.DTO.Trans;
using JALVINO.SH.Service.License;

namespace JALVINO.SH.Service.Business.Trans
{
    public class BranchLockInfoHandler : BaseTransHandler
    {
        public BranchLockInfoHandler() : base("/DataTrans/UploadBranchLockInfo")
        {
        }

        public void BranchLockInfoUpload()
        {
            StartTimeCounting();
            var info = new JalviNoLicense().QueryLicenseInfo();
            if (info == null)
            {
                Logger.Error("未取得分店加密锁信息，不上传。");
                return;
            }
            info.ProductId = EVMETOREngine.Instance.Config.BranchNo;
            var response = HttpDownloader.PostData<DataTransResponseDTO>(ServiceAddress, info, 100000);
            WriteTransLog(new DataTransLogDTO
            {
                Dir = TransDirection.Upload,
                DisplayName = "分店加密锁信息",
                TableName = string.Empty,
                RowCount = 1,
                Success = response.Success,
                Error = response.Success ? string.Empty : response.Message,
                ElapsedTime = ExecuteTime,
                TransTime = DateTime.Now
            });
        }
    }
}
