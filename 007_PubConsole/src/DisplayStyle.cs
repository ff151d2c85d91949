namespace PubConsole
{

    /// <summary>
    /// Three display styles: None (default value 0), Item and Func.
    /// </summary>
    public enum DisplayStyle
    {
        None,
        Item,
        Func
    }
}
