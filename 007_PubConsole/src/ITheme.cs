namespace PubConsole
{
    /// <summary>
    /// Theme contract with a read-only int Code and an Init method.
    /// </summary>
    public interface ITheme
    {
        int Code { get; }
        void Init();
    }
}
