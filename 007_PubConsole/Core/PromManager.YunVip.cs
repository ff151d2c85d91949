using PubConsole.YunVip;

namespace PubConsole
{
    public partial class PromManager
    {
        /// <summary>
        /// 云会员参数: 门店、操作员、产品等取自 Init 的参数, 云商户号、商户密钥、偏移值取服务端系统参数
        /// (yun_merchant_id, yun_merchant_key, yun_secret_offset; 门店未设时取总部的). 商户号为 0 时云会员接口不调用.
        /// </summary>
        private void InitYunParam(SpContext spCont)
        {
            GParm parm = spCont.SParam;
            YunParm yun = new YunParm();
            yun.AppId = parm.AppId;
            yun.ProductId = parm.ProductId;
            yun.ProductName = parm.ProductName;
            yun.zbBranchNo = parm.zbBranchNo;
            yun.BranchNo = parm.BranchNo;
            yun.StockNo = parm.StockNo;
            yun.PosId = parm.PosId;
            yun.OperId = parm.OperId;
            yun.AppDir = parm.AppDir;
            yun.ServerConnStr = parm.ServerConnStr;
            yun.DogId = parm.DogId;
            yun.ProductNumId = parm.ProductNumId;
            yun.ProductShortName = parm.ProductShortName;
            yun.YunMerchantId = SISString.TryInt(GetCalculteParam(spCont, "yun_merchant_id", "0"));
            yun.YunMerchantKey = GetCalculteParam(spCont, "yun_merchant_key", "");
            yun.YunSecretOffset = GetCalculteParam(spCont, "yun_secret_offset", "");
            spCont.YunParam = yun;
        }
    }
}
