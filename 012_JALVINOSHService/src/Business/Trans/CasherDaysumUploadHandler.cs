/*
 * Uploads cashier day-end sheets using the generic upload handler with the CasherDaySum type.
 */
using EVMETOR.Core.Data;
using EVMETOR.SH.Trans.Contracts.DTO.Trans;
using System.Data.Common;

namespace JALVINO.SH.Service.Business.Trans
{
    /// <summary>
    /// 收银员日结表单上传处理
    /// </summary>
    public class CasherDaysumUploadHandler : UploadHandler<CasherDaysum>
    {
        public CasherDaysumUploadHandler() : base(UploadType.CasherDaySum) { }
    }    
}
