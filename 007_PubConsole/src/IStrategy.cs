namespace PubConsole
{
    /// <summary>
    /// One generic method takes a GiftOption and returns BaseResponse&lt;T&gt;, T chosen by the
    /// caller.
    /// </summary>
    public interface IStrategy
    {
        BaseResponse<T> ReCalcAmt<T>(GiftOption option);
    }
}
