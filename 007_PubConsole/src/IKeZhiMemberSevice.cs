using PubConsole.YunVip;

namespace PubConsole
{
    /// <summary>
    /// Covers KeZhi member lookup, settlement and return; each call takes its own parameter type
    /// and returns its own result type.
    /// </summary>
    public interface IKeZhiMemberSevice
    {

        /// <summary>
        /// 可直系统会员接口
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
         LoginResult GetKeZhiMember(LoginParam param);

        /// <summary>
        /// 可直结算接口
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        SettlementResult ConfirmKeZhiSettlement( SettlementKeZhiParam param);

        /// <summary>
        /// 可直次退货接口
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        SaleReturnKeZhiResult KeZhiSaleReturn(SaleReturnKeZhiParam param);


    }
}
