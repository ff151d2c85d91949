/*
 * Table kinds numbered from 1: saleflow is 1 through payLog at 6.
 */
namespace PubConsole
{

    public enum TableType
    {
        saleflow = 1,
        payflow,
        acclist,
        operatorLog,
        posAcount,
        payLog
    }
}
