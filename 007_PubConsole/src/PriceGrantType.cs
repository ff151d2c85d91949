/*
 * Price grant kinds numbered from None (0) and InPrice (1) to DcPrice (6).
 */
namespace PubConsole
{

    public enum PriceGrantType
    {
        None=0,
        InPrice = 1,
        CostPrice,
        SalePrice,
        WsPrice,
        VipPrice,
        DcPrice
    }
}
