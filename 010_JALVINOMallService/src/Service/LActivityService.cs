/*
 * Fetches the shop's activity list through the inherited encrypted lottery request and logs under
 * its own activity directory. The request carries only the shop id and a fresh timestamp. The
 * reply's code and message are always copied, and its data becomes Result only when the code is
 * 1000.
 */
using JALVINO.Mall.Service.Model;
using JALVINO.Mall.Service.Model.Web;
using JALVINO.Mall.Service.Util;

namespace JALVINO.Mall.Service.Service
{
    public class LActivityService :LotteryServiceV3
    {
        private const string _url = "/vstore/lottery-service/offline/lottery/record/getActivityList";

        protected override void CreateObject()
        {
            // Replaces the base log target so that activity calls are written to a separate
            // directory.
            _log = new ULog(new string[] { "servicelog", "activity" });
        }

        public override string UrlAddress
        {
            get
            {
                return _url;
            }
        }

        protected override MInvokeResult InnerInvoke(object argument)
        {
            RequestBase request = new RequestBase();
            request.shopId = MSConfig.ShopId;
            request.timestamp = UData.GetUnixTimestamp();

            LActivityResponse response = InvokeService<LActivityResponse>(request);
            MInvokeResult mInvo = new MInvokeResult();
            mInvo.Message = response.message;
            mInvo.Code = response.code;
            if(response.code == 1000)
            {
                mInvo.Success = true;
                mInvo.Result = response.data;
            }
            return mInvo;
        }
    }
}
