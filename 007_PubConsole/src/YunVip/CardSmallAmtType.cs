namespace PubConsole.YunVip
{
    /// <summary>
    /// Starts at 1, so a default 0 is not a defined member.
    /// </summary>
    public enum CardSmallAmtType
    {
       Pay=1//储
        ,AddAmt=2   //赠
        ,ReturnLEP=3//利
    }
}
