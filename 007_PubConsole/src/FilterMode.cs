namespace PubConsole
{
    /// <summary>
    /// Filter kinds: None (default value 0), Supplier, Cls and Brand.
    /// </summary>
    public enum FilterMode
    {
        None,
        Supplier,
        Cls,
        Brand
    }
}
