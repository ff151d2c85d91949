/*
 * Promotion data kinds numbered 1 (MainItem) to 9 (ItemSUP); 0 names no member.
 */
namespace PubConsole
{

    public enum PromDataType
    {
        MainItem = 1,
        SendItem,
        JoinItem,
        ItemCls,
        ItemPP,
        ClsPP,
        RangeAll,//促销范围为当前门店
        SendGift,
        ItemSUP
    }
}
