/*
 * Eight base code kinds, numbered explicitly from 0 to 7 so stored integers keep their meaning.
 */
namespace PubConsole
{
    public enum BaseCodeType
    {
        BaseCode = 0,
        Season = 1,
        Material = 2,
        Class = 3,
        Brand = 4,
        Financials = 5,
        CustomerArea = 6,
        SupplierArea = 7
    }
}
