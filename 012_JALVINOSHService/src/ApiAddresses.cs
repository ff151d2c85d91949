/*
 * Holds the relative route paths that the branch service calls on the head-office side. The
 * BranchConfiguration routes cover initialization, connection and version checks, and settings.
 * The DataTrans routes cover uploads, downloads and their verification.
 */

namespace JALVINO.SH.Service
{
    /// <summary>
    /// Each value is a bare path that begins with a slash and holds no host or query part.
    /// </summary>
    public class ApiAddresses
    {
        /// <summary>
        /// 4.	分店初始化接口(/BranchConfiguration/FinishInitialize)
        /// </summary>
        public const string FinishInitializeUrl = "/BranchConfiguration/FinishInitialize";

        public const string TestConnectionUrl = "/BranchConfiguration/TestConnection";

        public const string CheckInitilizedUrl = "/BranchConfiguration/CheckInitilized";

        /// <summary>
        /// Upload and VerifyUploadData are separate routes under DataTrans. The VipDeduct routes
        /// below form a matching verify-and-upload pair for the consumption flow.
        /// </summary>
        public const string DataUploadUrl = "/DataTrans/Upload";

        public const string DataDownloadUrl = "/DataTrans/Download";

        public const string VerifyDataUrl = "/DataTrans/VerifyUploadData";

        /// <summary>
        /// 检查是否有新版本
        /// </summary>
        public const string CheckNewVersionUrl = "/BranchConfiguration/CheckUpdate";
        /// <summary>
        /// 上报更新信息
        /// </summary>
        public const string ReportUpdateUrl = "/BranchConfiguration/ReportUpdateVersion";

        /// <summary>
        /// 检查POS版本
        /// </summary>
        public const string CheckPosVersionUrl = "/BranchConfiguration/CheckPosUpdate";

        /// <summary>
        /// 获取设置参数
        /// </summary>
        public const string GetSettingParamUrl = "/BranchConfiguration/GetSettingParam";

        /// <summary>
        /// 消费验证上传文件地址
        /// </summary>
        public const string VerifyVipDeductDataUrl = "/DataTrans/VerifyVipDeductUploadData";

        /// <summary>
        /// 消费流水上传地址
        /// </summary>
        public const string VipDeductUploadUrl = "/DataTrans/UploadVipDeductFlow";
    }
}
