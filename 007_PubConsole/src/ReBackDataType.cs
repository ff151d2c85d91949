/*
 * Three return-back modes: None (0), ReBackItem and ReBackAll.
 */
namespace PubConsole
{

    public enum ReBackDataType
    {
        None,
        ReBackItem,
        ReBackAll
    }
}
