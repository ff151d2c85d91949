/*
 * Three sheet display modes: Sum (default value 0), Standard and Detail.
 */
namespace PubConsole
{
    public enum SheetDispalyMode
    {
        Sum,Standard,Detail
    }
}
