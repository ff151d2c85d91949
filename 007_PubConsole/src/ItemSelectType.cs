/*
 * Selection scopes: NONE (0), then ItemCls, ItemBrand, ItemSupcust and ItemAll.
 */
namespace PubConsole
{

    public enum ItemSelectType
    {
        NONE,
        ItemCls,
        ItemBrand,
        ItemSupcust,
        ItemAll
    }
}
