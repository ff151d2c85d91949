/*
 * String flags numbered explicitly from 0 to 16, covering ids, branches, data grants, and date,
 * number, price, amount and rate formats.
 */
namespace PubConsole
{
    public enum StrFlag
    {
        ItemStatus = 0,
        OperID = 1,
        Product = 2,
        Stock = 3,
        Branch = 4,
        zbBranch = 5,
        DataGrantType = 6,
        ItemBrandDataGrant = 7,
        ItemClsDataGrant = 8,
        DateFormat = 9,
        DateTimeFormat = 10,
        NumberFormat = 11,
        PriceFormat = 12,
        AmountFormat = 13,
        RateFormat = 14,
        PriceRight = 15,
        Oper_GrantBranch=16
    }
}
