namespace PubConsole
{

    /// <summary>
    /// Starts at 1, so XYT is 2 and KLD is 3, and 0 is undefined.
    /// </summary>
    public enum ProductType
    {
        Standard = 1,//标配
        XYT,//小药通
        KLD    //康乐点
    }
}
