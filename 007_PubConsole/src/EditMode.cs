namespace PubConsole
{
    /// <summary>
    /// Two edit modes, New (default value 0) and Modify (1).
    /// </summary>
    public enum EditMode
    {
        New,
        Modify
    }
}
