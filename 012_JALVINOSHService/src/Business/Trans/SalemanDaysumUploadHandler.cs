/*
 * Uploads salesmen's daily summaries through the generic upload handler under the CashierDayEnd
 * upload type; all behaviour comes from the base class.
 */
using EVMETOR.Core.Data.Flying;
using EVMETOR.SH.Trans.Contracts;
using EVMETOR.SH.Trans.Contracts.DTO;
using EVMETOR.SH.Trans.Contracts.DTO.Trans;

namespace JALVINO.SH.Service.Business.Trans
{
    public class SalemanDaysumUploadHandler : UploadHandler<SalemanDaysum>
    {
        public SalemanDaysumUploadHandler()
            : base(UploadType.CashierDayEnd)
        {
        }
    }

}
