namespace PubConsole
{
    /// <summary>
    /// Minimal entity contract exposing one read-only Key of type object.
    /// </summary>
    public interface IEntity
    {
        object Key { get; }
    }
}
