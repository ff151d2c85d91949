namespace BizScaleLib.Printers
{
    public enum SNBC_ERROR
    {
        NO_ERROR = 0
    }

    public enum TICKET_PRINTER
    {
        T1 = 1
    }
}
