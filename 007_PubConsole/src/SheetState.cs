/*
 * Sheet states in the order New, Save, Approve, End, valued 0 to 3.
 */
namespace PubConsole
{
    public enum SheetState
    {
        New,
        Save,
        Approve,
        End
    }
}
