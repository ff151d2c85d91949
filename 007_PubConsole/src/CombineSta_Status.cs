/*
 * Combine states keyed by Chinese names; codes run 0 to 3, then jump to 6.
 */
namespace PubConsole
{
    public enum CombineSta_Status
    {
        普通商品 = 0
        ,捆绑商品 = 1//原则单被组合商品状态
        ,制单拆分= 2
        ,制单组合 = 3
        ,自动转货 =6
    }
}
